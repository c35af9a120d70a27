/*
 * A 4 by 4 block of the channel grid: GridControl's panes, drawing and toolbar, laid over the 8 by 8
 * electrode array from InitialChannel on, so the 16 panes show a part of the array in place.
 */
using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;

namespace ZenbeLor.Mobius.Logic.Gui.Common {
    public class Grid4x4Control : GridControl {
        public Grid4x4Control() {
            NumGridRows = 4;
            NumGridCols = 4;
        }
    }
}
