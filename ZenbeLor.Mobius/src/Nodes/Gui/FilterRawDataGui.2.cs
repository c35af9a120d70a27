/*
 * Edits a FilterRawDataNode's filter type and numeric filter parameter through two combo boxes.
 * Every way of committing the parameter ends in FilterParamComboBox_SelectedIndexChanged: a
 * selection, Enter, leaving the box, a flush or a change of type. That method parses the text and
 * restores the stored value if parsing fails. It then clamps the value to a range chosen by the
 * stored type, and stores it and fires only if it changed. Changing the type relabels the
 * parameter, replaces its suggested values, stores the type and then re-checks the parameter, all
 * settings access happening under the node's ssLock.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class FilterRawDataGui : BaseNodeGui
    {
        /// <summary>
        /// Holds the node whose settings and ssLock every handler uses; it stays null after the
        /// parameterless constructor.
        /// </summary>
        readonly private FilterRawDataNode logic;
        private System.Windows.Forms.Label FilterParamLabel;
        private System.Windows.Forms.ComboBox FilterParamComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox FilterTypeComboBox;

        #region Constructor
        public FilterRawDataGui()
            : base()
        { }

        public FilterRawDataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws InvalidCastException if the logic is not a FilterRawDataNode.
            logic = (FilterRawDataNode)nodeLogic;
            InitializeComponent();
            SetSettings();
        }
        #endregion

        #region Control settings
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Assumes the enum values equal the list positions 0 to 8; a changed index runs
                // the type handler, which stores the type again and re-checks the parameter.
                FilterTypeComboBox.SelectedIndex = (int)logic.settings.FilterType;
                // Selects the suggestion whose string equals the stored value's text.
                FilterParamComboBox.SelectedItem = logic.settings.FilterParam.ToString();
            }
        }

        protected override void EnableControls_OnGuiThread()
        {
            FilterTypeComboBox.Enabled = true;
            FilterParamComboBox.Enabled = true;
        }

        protected override void DisableControls_OnGuiThread()
        { }

        protected override void FlushModifications_OnGuiThread()
        {
            FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        private void FilterParamComboBox_Leave(object sender, EventArgs e)
        {
            FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        private void FilterParamComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys only edit the text; the value is committed only on Enter.
            if (e.KeyCode != Keys.Enter) return;
            FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        private void FilterParamComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // First we check if what is in the Param ComboBox is valid. If parse fails, restore the previous val
            double myValue;
            // Unparsable text, such as an empty box, puts the stored value back without clamping
            // or firing.
            if (!double.TryParse(FilterParamComboBox.Text, out myValue))
            {
                lock (logic.ssLock)
                {
                    FilterParamComboBox.Text = logic.settings.FilterParam.ToString();
                }
                return;
            }

            // In the other case it's a number . Next we see if the new val is in the range (for that filter)
            // If not, reset it to the max/min value
            lock (logic.ssLock)
            {
                double myMin, myMax;
                // The range comes from the stored type, not the type box, so the type handler must
                // store the type before calling here.
                switch (logic.settings.FilterType)
                {
                    case FilterRawDataSettings.FilterTypeEnum.DC_Remove:
                        myMin = 0.5; myMax = 5000; break;
                    case FilterRawDataSettings.FilterTypeEnum.BesselHighPass2:
                    case FilterRawDataSettings.FilterTypeEnum.BesselHighPass9:
                        myMin = 0; myMax = 10000; break;
                    case FilterRawDataSettings.FilterTypeEnum.BesselLowPass2:
                    case FilterRawDataSettings.FilterTypeEnum.BesselLowPass9:
                        myMin = 0; myMax = 10000; break;
                    case FilterRawDataSettings.FilterTypeEnum.Smoothing:
                        myMin = 0.1; myMax = 200; break;
                    case FilterRawDataSettings.FilterTypeEnum.DownSampling:
                    case FilterRawDataSettings.FilterTypeEnum.DownSamplingNoLowPass:
                        myMin = 500; myMax = 20000; break;
                    case FilterRawDataSettings.FilterTypeEnum.None:
                        myMin = 0; myMax = 2000; break;
                    default:
                        throw PDebug.Ex(this, "Wrong filter type");
                }

                // Check if we're off range
                if (myValue < myMin)
                {
                    // Bounds are inclusive; with DownSampling, 300 becomes 500 and 25000 becomes
                    // 20000, in the box and in storage.
                    FilterParamComboBox.Text = myMin.ToString();
                    myValue = myMin;
                }
                else if (myValue > myMax)
                {
                    FilterParamComboBox.Text = myMax.ToString();
                    myValue = myMax;
                }

                // Only act if there is an actual change in settings
                if (myValue != logic.settings.FilterParam)
                {
                    logic.settings.FilterParam = myValue;
                    FireSettingsChanged();
                }
            }
        }

        private void FilterTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Set the filter param as a series of bullets that represent what is sane. The filtering setting itself will check if the value
            // is between ranges
            int myIndex = FilterTypeComboBox.SelectedIndex;
            // Positions follow the list order: 0 DC remove, 1 to 4 Bessel, 5 Smoothing, 6 and 7
            // down-sampling, 8 None, which hides the parameter controls.
            if (myIndex == 8)
            {
                FilterParamLabel.Visible = false;
                FilterParamComboBox.Visible = false;
            }
            else
            {
                FilterParamLabel.Visible = true;
                FilterParamComboBox.Visible = true;
            }

            if (myIndex == 0)
            {
                FilterParamLabel.Text = "Typical spike length (ms)";
                PopulateOptions("3", "5", "10", "15");
            }
            else if (myIndex == 1 || myIndex == 2 || myIndex == 3 || myIndex == 4)
            {
                FilterParamLabel.Text = "Cutoff freq (Hz)";
                PopulateOptions("1000", "2500", "5000", "10000");
            }
            else if (myIndex == 5)
            {
                FilterParamLabel.Text = "Window size (ms)";
                PopulateOptions("3", "5", "10", "15");
            }
            else if (myIndex == 6 || myIndex == 7)
            {
                FilterParamLabel.Text = "Sampling freq (Hz)";
                PopulateOptions("3000", "5000", "10000", "15000");
            }
            else if (myIndex != 8)
            {
                // Reached for any other index, such as -1 when nothing is selected.
                throw PDebug.Ex(this, "Invalid selected index" + myIndex);
            }

            // Communicate the new value
            lock (logic.ssLock)
            {
                // Stored before the re-check below, because that check takes its range from the
                // stored type.
                logic.settings.FilterType = (FilterRawDataSettings.FilterTypeEnum)myIndex;
            }

            // The type change fires here; the re-check fires again only if it alters the
            // parameter, so DC remove at 2000 switched to Smoothing stores 200.
            FireSettingsChanged();

            // Calling the next to set the appropriate min/max range
            FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Only the suggestions change; the parameter handler's ranges still decide what value is
        /// kept.
        /// </summary>
        private void PopulateOptions(string item1, string item2, string item3, string item4)
        {
            FilterParamComboBox.Items.Clear();
            FilterParamComboBox.Items.Add(item1);
            FilterParamComboBox.Items.Add(item2);
            FilterParamComboBox.Items.Add(item3);
            FilterParamComboBox.Items.Add(item4);
        }
        #endregion



        #region InitializeComponent

        /// <summary>
        /// The type list order must match the enum cast and the index tests in the type handler.
        /// </summary>
        private void InitializeComponent()
        {
            FilterParamLabel = new System.Windows.Forms.Label();
            FilterParamComboBox = new System.Windows.Forms.ComboBox();
            FilterTypeComboBox = new System.Windows.Forms.ComboBox();
            label2 = new System.Windows.Forms.Label();
            contentPanel.SuspendLayout();
            SuspendLayout();
            // 
            // contentPanel
            // 
            contentPanel.Controls.Add(label2);
            contentPanel.Controls.Add(FilterTypeComboBox);
            contentPanel.Controls.Add(FilterParamComboBox);
            contentPanel.Controls.Add(FilterParamLabel);
            contentPanel.Size = new System.Drawing.Size(151, 112);
            // 
            // FilterParamLabel
            // 
            FilterParamLabel.AutoSize = true;
            FilterParamLabel.Location = new System.Drawing.Point(12, 62);
            FilterParamLabel.Name = "FilterParamLabel";
            FilterParamLabel.Size = new System.Drawing.Size(61, 13);
            FilterParamLabel.TabIndex = 0;
            FilterParamLabel.Text = "Filter param";
            // 
            // FilterParamComboBox
            // 
            FilterParamComboBox.FormattingEnabled = true;
            FilterParamComboBox.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "20"});
            FilterParamComboBox.Location = new System.Drawing.Point(13, 80);
            FilterParamComboBox.Name = "FilterParamComboBox";
            FilterParamComboBox.Size = new System.Drawing.Size(127, 21);
            FilterParamComboBox.TabIndex = 1;
            FilterParamComboBox.SelectedIndexChanged += new System.EventHandler(FilterParamComboBox_SelectedIndexChanged);
            FilterParamComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(FilterParamComboBox_KeyDown);
            FilterParamComboBox.Leave += new System.EventHandler(FilterParamComboBox_Leave);
            // 
            // FilterTypeComboBox
            // 
            FilterTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            FilterTypeComboBox.FormattingEnabled = true;
            FilterTypeComboBox.Items.AddRange(new object[] {
            "DC remove",
            "Bessel highpass (2 pole)",
            "Bessel highpass (9 pole)",
            "Bessel lowpass (2 pole)",
            "Bessel lowpass (9 pole)",
            "Smoothing",
            "Down-sampling (Bessel)",
            "Down-sampling (no Bessel)",
            "None"});
            FilterTypeComboBox.Location = new System.Drawing.Point(11, 30);
            FilterTypeComboBox.Name = "FilterTypeComboBox";
            FilterTypeComboBox.Size = new System.Drawing.Size(129, 21);
            FilterTypeComboBox.TabIndex = 2;
            FilterTypeComboBox.SelectedIndexChanged += new System.EventHandler(FilterTypeComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(11, 13);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(52, 13);
            label2.TabIndex = 3;
            label2.Text = "Filter type";
            // 
            // FilterRawDataGui
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            MinimumSize = new System.Drawing.Size(151, 139);
            Name = "FilterRawDataGui";
            Size = new System.Drawing.Size(151, 139);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            ResumeLayout(false);

        }
        #endregion
    }
}
