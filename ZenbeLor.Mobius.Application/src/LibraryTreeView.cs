/*
 * Fills a WinForms tree with the node library's names and gives each entry an icon showing how it
 * relates to the selected protocol step. Library nodes fed by that step's available product get
 * the outgoing-gray icon. Library nodes whose products could satisfy one of the step's unmet
 * prerequisites get the incoming-gray icon. Repaint rebuilds the tree and has RepaintIcons set the
 * icons while tree positions still equal library positions. For a non-empty protocol it then drops
 * entries left with the empty icon and entries whose key fails the copy-protection check, and
 * NodeIndices records which library entry each remaining tree node stands for.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Application
{
    public class LibraryTreeView
    {
        private NodeLibrary nodeLibrary;
        private Protocol protocol;
        private TreeView libraryTreeView;
        private CopyProtection copyProtection;

        /// <summary>
        /// Runs parallel to TreeView.Nodes: element i is the library index of tree node i, so it
        /// stays valid only while entries are added and removed in lockstep, as Repaint does.
        /// </summary>
        public List<int> NodeIndices { get { return nodeIndices;  } }
        public TreeView TreeView { get { return libraryTreeView; } }

        List<int> nodeIndices = new List<int>();

        /// <summary>
        /// These values (0 to 4) are written straight into ImageIndex, so their order must match
        /// the tree view's image list.
        /// </summary>
        public enum IconType { Empty, Incomming, IncommingGray, Outgoing, OutgoingGray };

        #region Ctors

        public LibraryTreeView(TreeView libraryTreeView, Protocol protocol, NodeLibrary nodeLibrary, CopyProtection copyProtection)
        {
            this.copyProtection = copyProtection;
            this.libraryTreeView = libraryTreeView;
            this.nodeLibrary = nodeLibrary;
            this.protocol = protocol;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the whole tree between BeginUpdate and EndUpdate so the control redraws once.
        /// With protocolLength zero neither filter runs and every library name stays listed.
        /// </summary>
        public void Repaint(int selectedProtcolStepIndex, int protocolLength)
        {
            libraryTreeView.BeginUpdate();
            libraryTreeView.Nodes.Clear();
            libraryTreeView.SelectedNode = null;

            string[] names = nodeLibrary.Names;

            // When the library has no names, the tree is left empty and NodeIndices is not
            // rebuilt.
            if (names == null)
            {
                // No names loaded
                libraryTreeView.EndUpdate();
                return;
            }

            nodeIndices.Clear();

            for (int i = 0; i < names.Length; i++)
            {
                libraryTreeView.Nodes.Add(names[i]);
                nodeIndices.Add(i);
            }

            // Must run before any removal, because the icon methods address tree nodes by library
            // index, which only matches while the tree holds every name in library order.
            RepaintIcons(selectedProtcolStepIndex);

            if (protocolLength != 0)
            {

                // Walks backwards so RemoveAt does not shift entries not yet visited; each removal
                // is mirrored in nodeIndices to keep both lists aligned.
                for (int i = names.Length - 1; i >= 0; i--)
                {
                    if (libraryTreeView.Nodes[i].ImageIndex == (int)LibraryTreeView.IconType.Empty)
                    {
                        libraryTreeView.Nodes.RemoveAt(i);
                        nodeIndices.RemoveAt(i);
                    }
                }
            }

            if (protocolLength != 0)
            {
                // After the first filter, tree positions no longer equal library positions, so the
                // library entry is found through nodeIndices. Example: if only library entries 2
                // and 5 remain, tree node 1 maps to nodeIndices[1] = 5.
                for (int i = libraryTreeView.Nodes.Count - 1; i >= 0; i--)
                {
                    int index = nodeIndices[i];
                    string key = nodeLibrary.NodeList.Nodes[index].Key;
                    if (!copyProtection.HasValidKey(key))
                    {
                        libraryTreeView.Nodes.RemoveAt(i);
                        nodeIndices.RemoveAt(i);
                    }
                }
            }


            libraryTreeView.EndUpdate();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets every tree node to the empty icon, then runs the outgoing pass before the
        /// prerequisite pass, so a node matched by both passes ends up with the incoming-gray icon.
        /// </summary>
        private void RepaintIcons(int selectedProtcolStepIndex)
        {
            // set all to empty
            for (int i = 0; i < libraryTreeView.Nodes.Count; i++)
            {
                SetIconOfTreeNodeAtIndex(i, IconType.Empty);
            }

            // if selection not set yet or index is out of range - beat it
            if (selectedProtcolStepIndex > protocol.Length - 1)
            {
                return;
            }

            // gray out / edit icons of nodes that are not valid here...
            RepaintEnabledIcons(selectedProtcolStepIndex);
            RepaintPrereqIcons(selectedProtcolStepIndex);
        }

        /// <summary>
        /// For each prerequisite of the selected step, asks the library for nodes whose product
        /// datatype matches, finds each one's position by a linear key search, and marks it
        /// incoming-gray only when that prerequisite is not met.
        /// </summary>
        private void RepaintPrereqIcons(int selectedProtcolStepIndex)
        {
            if (selectedProtcolStepIndex > protocol.Length - 1)
            {
                return;
            }

            // Loop thru this selected nodes' prereqs...
            Node node = protocol.NodeList.Nodes[selectedProtcolStepIndex];
            Prereq[] prereqs = node.Prereqs;
            if (prereqs == null)
            {
                return;
            }
            for (int p = 0; p < prereqs.Length; p++)
            {
                Prereq prereq = prereqs[p];

                // See which Nodes(of the library) make this prereq happy...
                NodeList newNodes = nodeLibrary.NodeList.GetNodesMatchingProductDatatype(prereq.Datatypes);
                if (newNodes != null && newNodes.Nodes != null)
                {
                    // Look for it in library tree...
                    for (int i = 0; i < newNodes.Length; i++)
                    {
                        string key = newNodes.Nodes[i].Key;

                        bool keyFound = false;
                        int j = 0;
                        // With no match, j ends equal to nodeLibrary.Length and keyFound stays
                        // false, so j is used only on a hit; the first library node with that key
                        // wins.
                        for (j = 0; j < nodeLibrary.Length; j++)
                        {
                            if (nodeLibrary.NodeList.Nodes[j].Key == key)
                            {
                                keyFound = true;
                                break;
                            }
                        }

                        // If prereq is unmet, all library nodes that satisfy it are shown as incoming gray
                        if (keyFound && !prereq.IsMet)
                        {
                            SetIconOfTreeNodeAtIndex(j, IconType.IncommingGray);
                        }
                    }
                } // if()
            } // for()
        }

        /// <summary>
        /// Marks library nodes that take the selected step's product datatype as a prerequisite.
        /// This happens only when the product is available and the protocol reports no keyed
        /// exclusive receiver for that key at this step.
        /// </summary>
        private void RepaintEnabledIcons(int selectedProtcolStepIndex)
        {
            if (selectedProtcolStepIndex > protocol.Length - 1)
            {
                return;
            }

            // Loop thru this selected nodes' product...
            Node node = protocol.NodeList.Nodes[selectedProtcolStepIndex];
            if (null == node.Product)
            {
                return;
            }

            // See which nodes (from tree) are fed by this product...
            NodeList newNodes = nodeLibrary.NodeList.GetNodesMatchingPrereqDatatype(node.Product.Datatype);
            if (newNodes != null && newNodes.Nodes != null)
            {
                // Look for it in library tree...
                for (int i = 0; i < newNodes.Length; i++)
                {
                    string key = newNodes.Nodes[i].Key;

                    bool keyFound = false;
                    int j = 0;
                    for (j = 0; j < nodeLibrary.Length; j++)
                    {
                        if (nodeLibrary.NodeList.Nodes[j].Key == key)
                        {
                            keyFound = true;
                            break;
                        }
                    }
                    if (keyFound)
                    {
                        bool exclusiveReceiverHasKey = protocol.ProducerAtIndexHasKeyedExclusiveReceiver(selectedProtcolStepIndex, key);
                        if (node.Product.IsAvailable && !exclusiveReceiverHasKey)
                        {
                            SetIconOfTreeNodeAtIndex(j, IconType.OutgoingGray);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored. Both ImageIndex and SelectedImageIndex are set so the
        /// icon stays the same when the node is selected.
        /// </summary>
        private void SetIconOfTreeNodeAtIndex(int index, IconType type)
        {
            if (index < 0 || index > libraryTreeView.Nodes.Count - 1)
            {
                return;
            }

            TreeNode node = libraryTreeView.Nodes[index];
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

        #endregion
    }
}
