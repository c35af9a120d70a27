/*
 * Mirrors a protocol's node list into a flat TreeView and marks the selected node's dependencies
 * with icons. Repaint rebuilds one tree node per protocol node and restores the selection. It then
 * colours nodes with unmet required prerequisites red and recomputes icons. RepaintIcons clears
 * every icon, then marks producers of the selected node's met prerequisites, gray candidates for
 * its unmet ones, and nodes consuming its output. The colour and icon passes address tree nodes by
 * protocol index, so they depend on Repaint having rebuilt the tree after any change to the node
 * list.
 */
namespace ZenbeLor.Mobius.Application
{
    using System.Windows.Forms;
    using System.Drawing;

    using ZenbeLor.Mobius.Logic;

	public class ProtocolTreeView
	{
		#region Private Members

		private Protocol protocol;
		private TreeView treeViewProtocol;
        private int selectedIndex;
        private int previouslySelectedIndex;

        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set 
            { 
                // Every assignment shifts the old value into previouslySelectedIndex, even when
                // the new value is the same.
                this.previouslySelectedIndex = this.selectedIndex;
                this.selectedIndex = value;
            }
        }

        public int PreviouslySelectedIndex { get { return this.previouslySelectedIndex; } }

        public TreeView TreeView { get { return this.treeViewProtocol; } }
		#endregion Private Members

		#region Constructors

		public ProtocolTreeView(TreeView treeViewProtocol, Protocol protocol)
		{
			this.treeViewProtocol = treeViewProtocol;
			this.protocol = protocol;
		}

		#endregion Constructors

		#region Public Methods

		// Repaint
		public void Repaint()
		{
			// BeginUpdate and EndUpdate suppress redrawing while every node is cleared and
			// re-added.
			treeViewProtocol.BeginUpdate();
			treeViewProtocol.Nodes.Clear();
			for (int i = 0; i < protocol.Length; i++)
			{
				treeViewProtocol.Nodes.Add(protocol.NodeList.Nodes[i].FullName);
			}

			// An out-of-range index, such as -1, leaves the rebuilt tree with no selection.
			if (this.selectedIndex >= 0 && this.selectedIndex < this.protocol.Length)
				this.treeViewProtocol.SelectedNode = this.treeViewProtocol.Nodes[this.selectedIndex];

			this.RepaintColors();
			this.RepaintIcons();

			treeViewProtocol.EndUpdate();
		}

		// RepaintColors
		public void RepaintColors()
		{
			if(protocol == null)
				return;

			for (int i = 0; i < protocol.Length; i++)
			{
                if (protocol.NodeList.Nodes[i].HasUnmetRequiredPrereqs)
				{
					// Nodes are only ever turned red here. The fresh nodes made by Repaint are
					// what carry the default colour.
					treeViewProtocol.Nodes[i].ForeColor = Color.FromArgb(255, 50, 50);
				}
			}
		}

		// RepaintIcons
		public void RepaintIcons()
		{
			for (int i = 0; i < treeViewProtocol.Nodes.Count; i++)
			{
				SetIconOfTreeNodeAtIndex(i, IconType.Empty);
			}

			// The icons are cleared even when nothing is selected; only the marking passes need a
			// valid selection.
			if (this.selectedIndex < 0 || this.selectedIndex > protocol.Length - 1)
				return;

			this.RepaintPrereqIcons();

			this.RepaintEnabledIcons();
		}

		// RepaintPrereqIcons
		private void RepaintPrereqIcons()
		{
			if (this.selectedIndex < 0 || this.selectedIndex > protocol.Length - 1)
				return;

			Node selectedNode = this.protocol.NodeList.Nodes[selectedIndex];
			Prereq[] prereqs = selectedNode.Prereqs;

			if (prereqs == null)
				return;

			for (int i = 0; i < prereqs.Length; i++)
			{
				Prereq prereq = prereqs[i];

				if (prereq.IsMet)
				{
					// GetIndexFromId gives -1 for an unknown producer, and no icon is set then.
					int index = this.protocol.NodeList.GetIndexFromId(prereq.ProducerNodeId);

					if (index != -1)
						SetIconOfTreeNodeAtIndex(index, IconType.Incomming);
				}

				else
				{
                    // An unmet prerequisite has no fixed producer, so every node whose product
                    // matches its datatypes is a candidate.
                    NodeList nodes = protocol.NodeList.GetNodesMatchingProductDatatype(prereq.Datatypes);
					
					// Ignore self-reference for includes
					if (nodes.Length > 0)
					{
						// Walking backwards keeps deletions from shifting entries not yet visited.
						for (int indexInside = nodes.Length - 1; indexInside >= 0; indexInside--)
						{
							if (nodes.Nodes[indexInside].Id == selectedNode.Id)
							{
								nodes.DeleteAtIndex(indexInside);
							}
						}
					}
					
					if (nodes.Nodes != null)
					{
						for (int nodesIndex = 0; nodesIndex < nodes.Length; nodesIndex++)
						{
							// Candidates come from a separate list, so each one is mapped back to
							// its tree position by matching Id.
							for (int protocolIndex = 0; protocolIndex < this.protocol.Length; protocolIndex++)
							{
								if (this.protocol.NodeList.Nodes[protocolIndex].Id == nodes.Nodes[nodesIndex].Id)
								{
									SetIconOfTreeNodeAtIndex(protocolIndex, IconType.IncommingGray);
								}
							}
						}
					}
				}
			}
		}

		// RepaintEnabledIcons
		private void RepaintEnabledIcons()
		{
			if (this.selectedIndex < 0 || this.selectedIndex > protocol.Length - 1)
				return;

			Node selectedNode = this.protocol.NodeList.Nodes[selectedIndex];

			// A node without a product cannot satisfy anyone's prerequisite, so no outgoing icons
			// are set.
			if (selectedNode.Product == null)
				return;

			string selectedNodeId = selectedNode.Id;
		
			// Search the protocol for nodes that have an enabling prereq dependent on the currently selected node
			for (int index = 0; index < this.protocol.Length; index++)
			{
				Prereq[] prereqs = this.protocol.NodeList.Nodes[index].Prereqs;
				
				if (prereqs != null)
				{
					for (int prereqIndex = 0; prereqIndex < prereqs.Length; prereqIndex++)
					{
						if (prereqs[prereqIndex].IsMet && prereqs[prereqIndex].ProducerNodeId == selectedNodeId)
						{
							SetIconOfTreeNodeAtIndex(index, IconType.Outgoing);
							// One matching prerequisite is enough to mark a consumer, so the rest
							// of its list is skipped.
							break;
						}
					}
				}
			}
		}

		// SetIconOfTreeNodeAtIndex
		private void SetIconOfTreeNodeAtIndex(int index, IconType type)
		{
			// Invalid tree node index. May happen when user is changing the protocol name
			if (index < 0 || index > this.treeViewProtocol.Nodes.Count - 1)
				return;

			// Retrieve the treenode first
			TreeNode node = this.treeViewProtocol.Nodes[index];

			// Each icon's image index is its enum value, so the TreeView's image list must follow
			// the IconType order.
			switch (type)
			{
				case IconType.Empty:
					node.ImageIndex = (int)IconType.Empty;
					node.SelectedImageIndex = (int)IconType.Empty;

					break;

				case IconType.Incomming:
					node.ImageIndex = (int)IconType.Incomming;
					node.SelectedImageIndex = (int)IconType.Incomming;

					break;

				case IconType.IncommingGray:
					node.ImageIndex = (int)IconType.IncommingGray;
					node.SelectedImageIndex = (int)IconType.IncommingGray;

					break;

				case IconType.Outgoing:
					node.ImageIndex = (int)IconType.Outgoing;
					node.SelectedImageIndex = (int)IconType.Outgoing;

					break;

				case IconType.OutgoingGray:
					node.ImageIndex = (int)IconType.OutgoingGray;
					node.SelectedImageIndex = (int)IconType.OutgoingGray;

					break;
			}
		}

        public void DecrementSelectedIndex()
        {
            // Stops at 0, so the index never goes negative through this method.
            if (this.selectedIndex <= 0)
                return;

            this.SelectedIndex = this.selectedIndex - 1;
        }

		#endregion Public Methods

		#region Protected Enums

		/// <summary>
		/// Values 0 to 4 double as image list indices in SetIconOfTreeNodeAtIndex.
		/// </summary>
		public enum IconType
		{ 
			Empty,
			
			Incomming,
			
			IncommingGray,

			Outgoing,
			
			OutgoingGray
		};

		#endregion Protected Enums
	}
}
