/*
 * A 2 by 8 block of the channel grid: GridControl's panes, drawing and toolbar, laid over the 8 by 8
 * electrode array from InitialChannel on, so the 16 panes show a part of the array in place.
 */
using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;

namespace ZenbeLor.Mobius.Logic.Gui.Common {
    public class Grid2x8Control : GridControl {
        public Grid2x8Control() {
            NumGridRows = 2;
            NumGridCols = 8;
        }
    }
}
