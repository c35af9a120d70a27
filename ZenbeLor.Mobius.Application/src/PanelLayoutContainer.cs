/*
 * Hosts one BaseNodeGui control per protocol node inside a given container control and forwards
 * their events upward. AddNode builds the GUI from the node's logic, keys it by the node's hash
 * code, places it, wires its events and raises NodeGuiCreated. RemoveNode, UpdateNodeTitleBar and
 * UpdateTitlebarColors later find the GUI again by that same hash code through IndexFromHashKey.
 * Location, size, settings and command changes of each GUI are re-raised as container events, the
 * location, size and created ones carrying the hash key. The enable, disable, flush and tab
 * methods pass straight through to every hosted GUI.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Nodes.Gui;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Application
{
    public partial class PanelLayoutContainer : IUiContainer
    {
        #region Protected Members

        // the control that will contain the UI Controls we create
        Control containerControl = null;

        // a list of the Uis that could be visible at any one time
        List<BaseNodeGui> nodeGuis;

        string name;

        #endregion

        #region Events
        /// <summary>
        /// Re-raised from any hosted GUI's NewCommand, with that GUI as sender.
        /// </summary>
        public event BaseNodeGui.NodeGuiCommandHandler NewCommand;

        /// <summary>
        /// hashCodes and states are parallel arrays: states[i] applies to the GUI keyed by
        /// hashCodes[i]. Hash codes with no hosted GUI are skipped, and states must be at least as
        /// long as hashCodes.
        /// </summary>
        public void UpdateTitlebarColors(int[] hashCodes, Node.State[] states)
        {
            for (int i = 0; i < hashCodes.Length; i++)
            {
                int hashCode = hashCodes[i];

                int index = IndexFromHashKey(hashCode);
                if (index != -1)
                {
                    nodeGuis[index].UpdateTitlebarColor(states[i]);
                }
            }
        }

        /// <summary>
        /// Grid display GUIs recolor themselves, and every other GUI passes its child controls to
        /// ModifyChildren. The call sits inside a loop over the GUI's child controls, so it runs
        /// once per child, and a GUI with no child controls is left unchanged.
        /// </summary>
        public void UpdateChartColors(Color color)
        {
            for (int i = 0; i < nodeGuis.Count; i++)
            {
                for (int j = 0; j < nodeGuis[i].Controls.Count; j++)
                {
                    if ((nodeGuis[i] is GridDisplayGui))
                    {
                        (nodeGuis[i] as GridDisplayGui).UpdateChartColors(color);
                    }
                    else
                    {
                        ModifyChildren(nodeGuis[i].Controls, color);
                    }
                }
            }
        }

        /// <summary>
        /// A null container throws at once, since AddNode and RemoveNodeGuiAt add to and remove
        /// from its Controls collection.
        /// </summary>
        public PanelLayoutContainer(Control containerControl, string name)
        {
            if (containerControl == null)
            {
                throw PDebug.Ex(this, "containerControl is null");
            }
            this.containerControl = containerControl;
            this.name = name;
            nodeGuis = new List<BaseNodeGui>();
        }

        public delegate void NodeGuiCreatedHandler(object sender, NodeGuiCreatedEventArgs ngcea);
        public event NodeGuiCreatedHandler NodeGuiCreated;

        public delegate void NodeGuiLocationChangedHandler(object sender, NodeGuiLocationChangedEventArgs nglce);
        public event NodeGuiLocationChangedHandler NodeGuiLocationChanged;

        public delegate void NodeGuiSizeChangedHandler(object sender, NodeGuiSizeChangedEventArgs ngsce);
        public event NodeGuiSizeChangedHandler NodeGuiSizeChanged;

        public event EventHandler SettingsChanged;

        #endregion

        #region Event handlers

        private void NodeGui_SettingsChanged(object sender, EventArgs e)
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(sender, e);
            }
        }

        private void NodeGui_NewCommand(object sender, NodeGuiCommandEventArgs e)
        {
            if (NewCommand != null)
            {
                NewCommand(sender, e);
            }
        }

        private delegate void OneIntMethodInvoker(int value);
        private void NodeGui_NodeGuiCreated(BaseNodeGui newNodeGui)
        {
            if (NodeGuiCreated != null)
            {
                // AddNode calls this last, so the location, size and tab page sent are the ones
                // the GUI has after ConfigureLayout.
                NodeGuiCreated(newNodeGui, new NodeGuiCreatedEventArgs(newNodeGui.HashKey, true, newNodeGui.Location, newNodeGui.Size, newNodeGui.TabPageIndex));
            }
        }

        private void NodeGui_LocationChanged(object source, EventArgs e)
        {
            // A sender that is not a BaseNodeGui is ignored, as is a change with no subscriber.
            BaseNodeGui nodeGui = source as BaseNodeGui;
            if (nodeGui != null && NodeGuiLocationChanged != null)
            {
                NodeGuiLocationChanged(source, new NodeGuiLocationChangedEventArgs(nodeGui.HashKey, nodeGui.Location));
            }
        }

        private void NodeGui_SizeChanged(object source, EventArgs e)
        {
            BaseNodeGui nodeGui = source as BaseNodeGui;
            if (nodeGui != null && NodeGuiSizeChanged != null)
            {
                NodeGuiSizeChanged(source, new NodeGuiSizeChangedEventArgs(nodeGui.HashKey, nodeGui.Size));
            }
        }

        #endregion

        public void SetCurrentTabIndex(int currentTabIndex)
        {
            if (nodeGuis == null)
            {
                return;
            }

            for (int i = 0; i < nodeGuis.Count; i++)
            {
                nodeGuis[i].SetCurrentTabIndex(currentTabIndex);
            }
        }

        public void DisableNodeGuis()
        {
            if (nodeGuis == null)
            {
                return;
            }

            for (int i = 0; i < nodeGuis.Count; i++)
            {
                nodeGuis[i].DisableControls();
            }
        }

        public void EnableNodeGuis()
        {
            if (nodeGuis == null)
            {
                return;
            }

            for (int i = 0; i < nodeGuis.Count; i++)
            {
                nodeGuis[i].EnableControls();
            }
        }

        public void FlushModifications()
        {
            if (nodeGuis == null)
            {
                return;
            }

            for (int i = 0; i < nodeGuis.Count; i++)
            {
                nodeGuis[i].FlushModifications();
            }
        }

        /// <summary>
        /// Throws NullReferenceException when the node has no logic or when no GUI could be created
        /// for it; in both cases nothing has been added to the list or the container yet.
        /// </summary>
        public object AddNode(string libraryName, Node node, bool isNewNode)
        {
            if (node.NodeLogic == null)
            {
                throw new System.NullReferenceException("PanelLayoutContainer.Add: node.NodeLogic is null");
            }

            // The node's hash code is the only link between node and GUI. RemoveNode and
            // UpdateNodeTitleBar recompute it, so it must not change while the node is shown.
            int newHashKey = node.GetHashCode();
            BaseNodeGui newNodeGui = BaseNodeGui.CreateNodeGui(libraryName, node.Key, node.NodeLogic, newHashKey);
            if (newNodeGui == null)
            {
                throw new System.NullReferenceException("PanelLayoutContainer.Add: new node GUI is null");
            }

            nodeGuis.Add(newNodeGui);

            // Add to control collection
            containerControl.Controls.Add(newNodeGui);

            // New nodes are staggered diagonally by the GUI count taken after this GUI was added,
            // so with two GUIs already hosted the third lands at (90, 90). The position is written
            // back into node.LayoutInfo, so the node keeps it.
            if (isNewNode)
            {
                int index = NumNodes;
                int delta = 30;     // Offset for stacking new nodes

                node.LayoutInfo.X = index * delta;
                node.LayoutInfo.Y = index * delta;
            }
            newNodeGui.ConfigureLayout(node.LayoutInfo);

            newNodeGui.Title = node.FullName;

            newNodeGui.Parent = containerControl;
            newNodeGui.BringToFront();

            // Handlers are attached only after ConfigureLayout and the title are set, so the
            // initial placement is not relayed as a location or size change; NodeGuiCreated
            // reports it instead.
            newNodeGui.LocationChanged += new EventHandler(NodeGui_LocationChanged);
            newNodeGui.SizeChanged += new EventHandler(NodeGui_SizeChanged);
            newNodeGui.SettingsChanged += new EventHandler(NodeGui_SettingsChanged);            
            newNodeGui.NewCommand += new BaseNodeGui.NodeGuiCommandHandler(NodeGui_NewCommand);

            NodeGui_NodeGuiCreated(newNodeGui);

            return newNodeGui;
        }

        public void RemoveNode(Node node)
        {
            // For a node with no hosted GUI the lookup gives -1, which RemoveNodeGuiAt ignores.
            RemoveNodeGuiAt(IndexFromHashKey(node.GetHashCode()));
        }

        public void UpdateNodeTitleBar(Node node)
        {
            int index = IndexFromHashKey(node.GetHashCode());
            if (index < 0 || index >= NumNodes)
            {
                return;
            }
            nodeGuis[index].Title = node.FullName;
        }

        /// <summary>
        /// Linear search that returns the first GUI with a matching key, or -1 when there is none
        /// or the list is null.
        /// </summary>
        private int IndexFromHashKey(int targetHashKey)
        {
            if (nodeGuis == null)
            {
                return -1;
            }

            for (int i = 0; i < nodeGuis.Count; i++)
            {
                if (nodeGuis[i].HashKey == targetHashKey)
                {
                    return i;
                }
            }

            return -1;
        }

        public void Clear()
        {
            if (nodeGuis == null)
            {
                return;
            }

            // Removes from the end so no remaining GUI shifts position during the loop.
            while (NumNodes > 0)
            {
                RemoveNodeGuiAt(NumNodes - 1);
            }
        }

        /// <summary>
        /// Detaches the settings and command relays, disposes the GUI, and drops it from both the
        /// container's controls and the list. An out-of-range index does nothing.
        /// </summary>
        private void RemoveNodeGuiAt(int index)
        {
            if (index < 0 || index >= NumNodes)
            {
                return;
            }

            nodeGuis[index].SettingsChanged -= new EventHandler(NodeGui_SettingsChanged);
            nodeGuis[index].NewCommand -= new BaseNodeGui.NodeGuiCommandHandler(NodeGui_NewCommand);
            nodeGuis[index].Dispose();
            containerControl.Controls.Remove(nodeGuis[index]);

            nodeGuis.RemoveAt(index);
        }

        #region Properties

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public int NumNodes
        {
            get
            {
                if (nodeGuis != null)
                {
                    return nodeGuis.Count;
                }
                return 0;
            }
        }

        #endregion

        #region IUiContainer Methods

        /// <summary>
        /// Throws on every call, as does ReadFromXml below.
        /// </summary>
        public void SaveToStream(System.IO.StreamWriter sw)
        {
            throw PDebug.Ex(this, "Not implemented");
        }

        public void ReadFromXml(XmlTextReader tr)
        {
            throw PDebug.Ex(this, "Not implemented");
        }

        #endregion
    }
}
