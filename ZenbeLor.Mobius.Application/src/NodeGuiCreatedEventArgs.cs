using System;

using System.Xml.Serialization;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

using System.Drawing.Design;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace ZenbeLor.Mobius.Application
{
    #region Eventargs

    public class NodeGuiCreatedEventArgs : EventArgs
    {
        private int nodeHashCode;
        private bool isResizable;
        private Point location;
        private Size size;
        private int tabPageIndex;

        public NodeGuiCreatedEventArgs (int nodeHashCode, bool isResizable, Point location, Size size, int tabPageIndex)
        {
            this.nodeHashCode = nodeHashCode;
            this.isResizable = isResizable;
            this.location = location;
            this.size = size;
            this.tabPageIndex = tabPageIndex;
        }
		/// <summary>
		/// Returns the Identifier of the hosting Node
		/// </summary>
        public int NodeHashCode
        {
            get { return nodeHashCode; }
        }
        
		/// <summary>
		/// Returns the node's UI location
		/// </summary>
		public Point Location
        {
            get { return location; }
        }
        
		/// <summary>
		/// Returns the size of the Node's UI
		/// </summary>
        public Size Size
        {
            get { return size; }
        }
        
		/// <summary>
		/// True if the node is resizable (for user controlled nodes e.g. TextPromot Node)
		/// false otherwise.
		/// </summary>
        public bool IsResizable
        {
            get { return isResizable; }
        }
        
		/// <summary>
		/// The Tab Page Index - used when multiple nodes reside in a single UISubPanel
		/// e.g. NodeForm of ArrraySplitter
		/// </summary>
        public int TabPageIndex
        {
            get { return tabPageIndex; }
        }
    }
    #endregion
}
