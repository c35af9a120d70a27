/*
 * Shows one node's cross-channel average interspike interval as a single value label. The
 * constructor keeps a typed reference to the node logic and builds the controls. Each display
 * update then reads the value under the logic's settings lock and formats it in milliseconds, or
 * shows a blank label while the value is NaN.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Nodes.Gui {
	// ====================================================================================
	// Class: ComputeInterspikeGui
	// ====================================================================================
	public class ComputeInterspikeGui : BaseNodeGui {
        private System.Windows.Forms.Label aveLabel;
        private System.Windows.Forms.Label aveISIValueLabel;
        private ZenbeLor.Mobius.Logic.ComputeInterspikeNode logic;
		//- -constructors----------------------------------------------------------
        private void InitializeComponent() {
            this.aveLabel = new System.Windows.Forms.Label();
            this.aveISIValueLabel = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.aveISIValueLabel);
            this.contentPanel.Controls.Add(this.aveLabel);
            this.contentPanel.Size = new System.Drawing.Size(173, 71);
            // 
            // aveLabel
            // 
            this.aveLabel.AutoSize = true;
            this.aveLabel.Location = new System.Drawing.Point(22, 12);
            this.aveLabel.Name = "aveLabel";
            this.aveLabel.Size = new System.Drawing.Size(105, 13);
            this.aveLabel.TabIndex = 25;
            this.aveLabel.Text = "Average Channel ISI";
            // 
            // aveISIValueLabel
            // 
            this.aveISIValueLabel.AutoSize = true;
            this.aveISIValueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.aveISIValueLabel.Location = new System.Drawing.Point(31, 32);
            this.aveISIValueLabel.Name = "aveISIValueLabel";
            this.aveISIValueLabel.Size = new System.Drawing.Size(0, 17);
            this.aveISIValueLabel.TabIndex = 26;
            // 
            // ComputeInterspikeGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(175, 98);
            this.Name = "ComputeInterspikeGui";
            this.Size = new System.Drawing.Size(173, 98);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        public ComputeInterspikeGui() {
        }
        
        /// <summary>
        /// nodeLogic must be a ComputeInterspikeNode; any other logic type throws
        /// InvalidCastException at the cast below.
        /// </summary>
        public ComputeInterspikeGui(Mobius.Logic.BaseNodeLogic nodeLogic) 
            : base(nodeLogic) {
			
            this.logic = (ZenbeLor.Mobius.Logic.ComputeInterspikeNode)nodeLogic;

            // The labels are null until InitializeComponent runs, so the initial text can only be
            // set after this call.
            InitializeComponent();

            aveISIValueLabel.Text = "0.0";
		}

        //- -public properties------------------------------------------------------
		//- -public and static methods-----------------------------------------------
    //- -private methods-------------------------------------------------------
        protected override void UpdateDisplay_OnGuiThread() {
            // ssLock is the same lock the node logic holds while it writes its settings, so the
            // value read here is never half-updated.
            lock (logic.ssLock) {
                if (Double.IsNaN(logic.settings.CrossChannelAveISI_ms))
                    aveISIValueLabel.Text = String.Empty;
                else
                    aveISIValueLabel.Text = String.Format("{0:#.#}",logic.settings.CrossChannelAveISI_ms) + " ms";
            }
        }
	}
}
