/*
 * The 2 by 4 channel grid keeps its latest raw blocks, block timing and autoscale the same way as
 * the 4 by 4 grid, with the same settings.
 */
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.GridDisplay2x4
{
    public class GridDisplay2x4Node : GridDisplay4x4.GridDisplay4x4Node
    {
        public GridDisplay2x4Node(Node node, Protocol protocol)
            : base(node, protocol)
        {
        }
    }
}
