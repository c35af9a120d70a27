/*
 * Read-only event payload pairing a node's hash code with its new on-screen point; the tabbed
 * container passes it on to its subscribers unchanged.
 */
using System;
using System.Drawing;

namespace ZenbeLor.Mobius.Application
{
    public class NodeGuiLocationChangedEventArgs : EventArgs
    {
		private int nodeHashCode;
		private Point location;

		public NodeGuiLocationChangedEventArgs(int nodeHashCode, Point location)
		{
			this.nodeHashCode = nodeHashCode;
			this.location = location;
		}

		public int NodeHashCode
		{
			get { return this.nodeHashCode; }
		}

		public Point Location
		{
			get { return this.location; }
		}
    }
}
