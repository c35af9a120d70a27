/*
 * Event data that pairs a node's hash code with a GUI size. Both values are fixed at construction
 * and exposed read-only, so a handler can tell which node changed and what size it now has.
 */
namespace ZenbeLor.Mobius.Application
{
    using System;
    using System.Drawing;

    public class NodeGuiSizeChangedEventArgs : EventArgs
    {
        #region Private Members

        private int nodeHashCode;

        private Size nodeGuiSize;

        #endregion Private Members

        #region Constructors

        public NodeGuiSizeChangedEventArgs(int nodeHashCode, Size nodeGuiSize)
        {
            this.nodeHashCode = nodeHashCode;
            this.nodeGuiSize  = nodeGuiSize;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Identifies the node only by the hash code passed in, so a handler must match it against
        /// its own nodes.
        /// </summary>
        public int NodeHashCode
        {
            get { return this.nodeHashCode; }
        }

        public Size Size
        {
            get { return this.nodeGuiSize; }
        }

        #endregion Public Properties
    }
}
