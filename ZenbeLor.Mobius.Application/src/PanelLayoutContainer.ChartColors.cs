using System.Drawing;
using System.Windows.Forms;

using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;

namespace ZenbeLor.Mobius.Application
{
    public partial class PanelLayoutContainer
    {
        /// <summary>
        /// Gives every chart among the controls, and among their children, the new background:
        /// the plot area of a graph and the background of a channel grid, as the node screens set
        /// them from ProtocolSettings.ChartBackColor when they are built.
        /// </summary>
        private void ModifyChildren(Control.ControlCollection controls, Color color)
        {
            foreach (Control c in controls)
            {
                if (c is NationalInstruments.UI.WindowsForms.ScatterGraph)
                {
                    (c as NationalInstruments.UI.WindowsForms.ScatterGraph).PlotAreaColor = color;
                }
                else if (c is GridControl)
                {
                    (c as GridControl).BackgroundColor = color;
                    (c as GridControl).RepaintGridControl();
                }
                ModifyChildren(c.Controls, color);
            }
        }
    }
}
