/*
 * Shows the cross-channel average interspike interval from a ComputeInterspikeNode. The value is
 * read from the node's settings while holding the node's lock, and is written to a label, which is
 * left blank when the value is NaN.
 */
using ZenbeLor.Mobius.Logic;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class ComputeInterspikeGui : BaseNodeGui
    {
        private ComputeInterspikeNode logic;

        #region ComputeInterspikeGui Construction
        public ComputeInterspikeGui()
        {
        }

        public ComputeInterspikeGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            this.logic = (ComputeInterspikeNode)nodeLogic;
            InitializeComponent();
            // Shows a placeholder until the first display update replaces it.
            aveISIValueLabel.Text = "0.0";
        }
        #endregion

        #region ComputeInterspikeGui Implementation
        protected override void UpdateDisplay_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                if (double.IsNaN(logic.settings.CrossChannelAveISI_ms))
                {
                    aveISIValueLabel.Text = string.Empty;
                }
                else
                {
                    // The "#.#" format gives one decimal and no leading zero, so 12.34 shows as
                    // "12.3 ms" and 0.5 as ".5 ms".
                    aveISIValueLabel.Text = string.Format("{0:#.#}", logic.settings.CrossChannelAveISI_ms) + " ms";
                }
            }
        }
        #endregion
    }
}
