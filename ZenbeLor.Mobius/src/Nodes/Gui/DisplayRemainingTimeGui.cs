/*
 * Shows the number of the trace being recorded and the time left in it, as read from the
 * DisplayRemainingTimeNode's settings under its ssLock on every display update.
 */
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// A display-only node panel. The constructor casts the node logic and builds two labels, and
    /// the settings and flush hooks do nothing. All label text comes from the display-update hook.
    /// </summary>
    public class DisplayRemainingTimeGui : BaseNodeGui
    {
        private DisplayRemainingTimeNode logic;
        private Label TraceLabel;
        private Label RemainingTimeLabel;

        private void InitializeComponent()
        {
            this.TraceLabel = new System.Windows.Forms.Label();
            this.RemainingTimeLabel = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.TraceLabel);
            this.contentPanel.Controls.Add(this.RemainingTimeLabel);
            this.contentPanel.Size = new System.Drawing.Size(220, 60);
            // 
            // TraceLabel
            // 
            this.TraceLabel.AutoSize = true;
            this.TraceLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.TraceLabel.Location = new System.Drawing.Point(6, 6);
            this.TraceLabel.Name = "TraceLabel";
            this.TraceLabel.Size = new System.Drawing.Size(60, 20);
            this.TraceLabel.TabIndex = 0;
            this.TraceLabel.Text = "Trace: -";
            // 
            // RemainingTimeLabel
            // 
            this.RemainingTimeLabel.AutoSize = true;
            this.RemainingTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.RemainingTimeLabel.Location = new System.Drawing.Point(6, 32);
            this.RemainingTimeLabel.Name = "RemainingTimeLabel";
            this.RemainingTimeLabel.Size = new System.Drawing.Size(120, 20);
            this.RemainingTimeLabel.TabIndex = 1;
            this.RemainingTimeLabel.Text = "Remaining: -";
            // 
            // DisplayRemainingTimeGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "DisplayRemainingTimeGui";
            this.Size = new System.Drawing.Size(220, 87);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// This constructor leaves logic and both labels null, so the display hook must not run on
        /// an instance built this way.
        /// </summary>
        public DisplayRemainingTimeGui() { }

        public DisplayRemainingTimeGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws InvalidCastException if the logic of any other node type is passed.
            logic = (DisplayRemainingTimeNode)nodeLogic;
            InitializeComponent();
        }

        protected override void SetSettings_OnGuiThread()
        {
        }

        protected override void FlushModifications_OnGuiThread()
        {
        }

        /// <summary>
        /// Writes the trace number and the remaining time, e.g. 12500 ms as "Remaining: 12.5 s".
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            int traceNumber;
            double remainingTime_ms;
            // Both values are copied under one lock so they come from the same settings state;
            // formatting happens after the lock is released.
            lock (logic.ssLock)
            {
                traceNumber = logic.settings.TraceNumber;
                remainingTime_ms = logic.settings.RemainingTime_ms;
            }
            // The stored trace number is zero-based, so 0 is shown as "Trace: 1".
            TraceLabel.Text = "Trace: " + (traceNumber + 1);
            // The "0.0" format follows the current culture, so the decimal separator may be a
            // comma.
            RemainingTimeLabel.Text = "Remaining: " + (remainingTime_ms / 1000.0).ToString("0.0") + " s";
        }
    }
}
