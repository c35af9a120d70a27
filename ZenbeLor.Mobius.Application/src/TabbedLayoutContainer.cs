/*
 * Keeps one PanelLayoutContainer per tab page of a WinForms TabControl and routes node operations
 * to the container chosen by each node's LayoutInfo.TabPageIndex. Events raised by any panel
 * container are relayed outward with the original sender and arguments, so subscribers attach once
 * here rather than per tab. Bulk operations such as colour updates, enabling, disabling and
 * flushing loop over every container. Only tab names are written to and read back from a small XML
 * block. Reading works only into an empty container, and each name it finds recreates a tab
 * through AddTab.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Mobius.Application
{
	public class TabbedLayoutContainer : IUiContainer
	{
		/// <summary>
		/// Entry i belongs to tab page i; AddTab appends to both collections and RemoveTabAt
		/// removes from both at the same index, which keeps them aligned.
		/// </summary>
		private List<PanelLayoutContainer> containers;
		private TabControl tabControl;

		public event EventHandler SettingsChanged;
		public event BaseNodeGui.NodeGuiCommandHandler NewCommand;

		public TabbedLayoutContainer(TabControl tabControl)
		{
			containers = new List<PanelLayoutContainer>();
			this.tabControl = tabControl;
		}

		public void UpdateTitlebarColors(int[] hashCodes, Node.State[] states)
		{
			for (int i = 0; i < containers.Count; i++)
			{
				containers[i].UpdateTitlebarColors(hashCodes, states);
			}
		}

		public void UpdateChartColors(Color color)
		{
			for (int i = 0; i < containers.Count; i++)
			{
				containers[i].UpdateChartColors(color);
			}
		}

		public event PanelLayoutContainer.NodeGuiCreatedHandler NodeGuiCreated;
		public event PanelLayoutContainer.NodeGuiLocationChangedHandler NodeGuiLocationChanged;
		public event PanelLayoutContainer.NodeGuiSizeChangedHandler NodeGuiSizeChanged;

		/// <summary>
		/// Relay handlers pass the panel container's sender and arguments on unchanged, and do
		/// nothing when no one has subscribed here.
		/// </summary>
		private void PanelLayoutContainer_NodeGuiCreated(object sender, NodeGuiCreatedEventArgs e)
		{
			if (NodeGuiCreated != null) NodeGuiCreated(sender, e);
		}

		private void PanelLayoutContainer_NodeGuiLocationChanged(object sender, NodeGuiLocationChangedEventArgs e)
		{
			if (NodeGuiLocationChanged != null) NodeGuiLocationChanged(sender, e);
		}

		private void PanelLayoutContainer_NodeGuiSizeChanged(object sender, NodeGuiSizeChangedEventArgs e)
		{
			if (NodeGuiSizeChanged != null) NodeGuiSizeChanged(sender, e);
		}

		private void PanelLayoutContainer_SettingsChanged(object sender, EventArgs e)
		{
			if (SettingsChanged != null) SettingsChanged(sender, e);
		}

		private void PanelLayoutContainer_NewCommand(object sender, NodeGuiCommandEventArgs e)
		{
			if (NewCommand != null) NewCommand(sender, e);
		}

		/// <summary>
		/// Subscribing the relay handlers is what makes the new tab's node events reach this
		/// object's subscribers.
		/// </summary>
		public void AddTab(string name)
		{
			TabPage tabPage = new TabPage(name);
			tabControl.TabPages.Add(tabPage);
			PanelLayoutContainer newContainer = new PanelLayoutContainer(tabPage, name);
			containers.Add(newContainer);
			newContainer.NodeGuiCreated += new PanelLayoutContainer.NodeGuiCreatedHandler(PanelLayoutContainer_NodeGuiCreated);
			newContainer.NodeGuiLocationChanged += new PanelLayoutContainer.NodeGuiLocationChangedHandler(PanelLayoutContainer_NodeGuiLocationChanged);
			newContainer.NodeGuiSizeChanged += new PanelLayoutContainer.NodeGuiSizeChangedHandler(PanelLayoutContainer_NodeGuiSizeChanged);
			newContainer.SettingsChanged += new EventHandler(PanelLayoutContainer_SettingsChanged);
			newContainer.NewCommand += new BaseNodeGui.NodeGuiCommandHandler(PanelLayoutContainer_NewCommand);
		}

		/// <summary>
		/// Returns false for an out-of-range index, or for a tab that still holds nodes after
		/// showing a warning box, so nodes are never dropped along with their tab.
		/// </summary>
		public bool RemoveTabAt(int index)
		{
			if (index < 0 || index >= NumTabPages)
			{
				return false;
			}

			PanelLayoutContainer container = containers[index];

			if (container.NumNodes > 0)
			{
				MessageBox.Show(String.Format("Tab \"{0}\" is not empty\nRemoval aborted", container.Name), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// Unsubscribing with a freshly created delegate works because delegates to the same
			// method and target compare equal.
			container.NodeGuiCreated -= new PanelLayoutContainer.NodeGuiCreatedHandler(PanelLayoutContainer_NodeGuiCreated);
			container.NodeGuiLocationChanged -= new PanelLayoutContainer.NodeGuiLocationChangedHandler(PanelLayoutContainer_NodeGuiLocationChanged);
			container.NodeGuiSizeChanged -= new PanelLayoutContainer.NodeGuiSizeChangedHandler(PanelLayoutContainer_NodeGuiSizeChanged);
			container.SettingsChanged -= new EventHandler(PanelLayoutContainer_SettingsChanged);
			container.NewCommand -= new BaseNodeGui.NodeGuiCommandHandler(PanelLayoutContainer_NewCommand);
			container.Clear();

			containers.RemoveAt(index);
			tabControl.TabPages.RemoveAt(index);
			return true;
		}

		/// <summary>
		/// An out-of-range index is silently ignored, and only the container's Name is changed.
		/// </summary>
		public void RenameTab(int index, string name)
		{
			if (index < 0 || index >= containers.Count)
			{
				return;
			}

			containers[index].Name = name;
		}

		public void FlushModifications()
		{
			for (int i = 0; i < containers.Count; i++)
			{
				containers[i].FlushModifications();
			}
		}

		public void DisableNodeGuis()
		{
			for (int i = 0; i < containers.Count; i++)
			{
				containers[i].DisableNodeGuis();
			}
		}

		public void EnableNodeGuis()
		{
			for (int i = 0; i < containers.Count; i++)
			{
				containers[i].EnableNodeGuis();
			}
		}

		/// <summary>
		/// Every container receives the same index, not only the container at that index.
		/// </summary>
		public void SetCurrentTabIndex(int currentTabIndex)
		{
			for (int i = 0; i < containers.Count; i++)
			{
				containers[i].SetCurrentTabIndex(currentTabIndex);
			}
		}

		/// <summary>
		/// For example, with three tabs a node whose index is 2 goes to containers[2], while an
		/// index of 3 or -1 is logged and null is returned.
		/// </summary>
		public object AddNode(string libraryName, Node node, bool isNewNode)
		{
			int index = node.LayoutInfo.TabPageIndex;

			if ((0 <= index) && (index < NumTabPages))
			{
				return containers[index].AddNode(libraryName, node, isNewNode);
			}
			
			PDebug.Tag(this, "Invalid tab page index: " + index);
            return null;
		}

		/// <summary>
		/// Uses the same routing as AddNode, but an invalid index is only logged.
		/// </summary>
		public void RemoveNode(Node node)
		{
			int index = node.LayoutInfo.TabPageIndex;

			if ((0 <= index) && (index < NumTabPages))
			{
				containers[index].RemoveNode(node);
				return;
			}

			PDebug.Tag(this, "Invalid tab page index: " + index);
		}
		
		public void UpdateNodeTitleBar(Node node)
		{
			int index = node.LayoutInfo.TabPageIndex;

			if ((0 <= index) && (index < NumTabPages))
			{
				containers[index].UpdateNodeTitleBar(node);
				return;
			}

			PDebug.Tag(this, "Invalid tab page index: " + index);
		}
		
		/// <summary>
		/// Removes tabs from the last one backwards. Because RemoveTabAt refuses a tab that still
		/// has nodes, any non-empty tab makes this throw after its warning box is shown, and tabs
		/// removed before that point stay removed.
		/// </summary>
		public void RemoveAllTabs()
		{
			while (NumTabPages > 0)
			{
				if (!RemoveTabAt(NumTabPages - 1))
				{
					throw PDebug.Ex(this, "Failed to remove all tabs");
				}
			}
		}

		/// <summary>
		/// Clears each container's content but keeps every tab page and container in place.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < containers.Count; i++)
			{
				containers[i].Clear();
			}
		}

		public int NumTabPages
		{
			get { return containers.Count; }
		}

		/// <summary>
		/// A null writer produces no output. Names are written in tab order and escaped through
		/// StringAids.CleanXmlString, and ReadFromXml depends on this tab_page/name nesting.
		/// </summary>
		public void SaveToStream(StreamWriter sw)
		{
			if (sw == null)
			{
				return;
			}

			sw.WriteLine("    <layout_container>");
			for (int i = 0; i < NumTabPages; i++)
			{
				sw.WriteLine("        <tab_page>");
				sw.WriteLine("            <name>" + StringAids.CleanXmlString(containers[i].Name) + "</name>");
				sw.WriteLine("        </tab_page>");
			}
			sw.WriteLine("    </layout_container>\n");
		}

		/// <summary>
		/// Reads until the layout_container end element or the end of the stream. Any exception,
		/// including the non-empty check, is logged and swallowed, so tabs added before a failure
		/// remain.
		/// </summary>
		public void ReadFromXml(XmlTextReader tr)
		{
			// In tab_page element
			bool inTabPageElement = false;

			// In name element
			bool inNameElement = false;
			
			try
			{
				// Loaded tabs are appended, so any existing tab would offset their indices from
				// the saved order.
				if (NumTabPages > 0)
				{
					throw new Exception("Remove all tabs before calling this method");
				}

				while (tr.Read())
				{
					// Whitespace, comments, declarations and other node kinds are skipped.
					if ((tr.NodeType != XmlNodeType.Element) && (tr.NodeType != XmlNodeType.EndElement) && (tr.NodeType != XmlNodeType.Text))
					{
						continue;
					}

					// Look for the tab page element
					if ((tr.NodeType == XmlNodeType.Element) && (tr.Name == "tab_page"))
					{
						inTabPageElement = true;
						continue;
					}

					// Look for the name element
					if ((tr.NodeType == XmlNodeType.Element) && (tr.Name == "name"))
					{
						inNameElement = true;
						continue;
					}
					
					// End of elements
					if ((tr.NodeType == XmlNodeType.EndElement) && (tr.Name == "tab_page"))
					{
						inTabPageElement = false;
						continue;
					}
					if ((tr.NodeType == XmlNodeType.EndElement) && (tr.Name == "name"))
					{
						inNameElement = false;
						continue;
					}
					if ((tr.NodeType == XmlNodeType.EndElement) && (tr.Name == "layout_container"))
					{
						break;
					}

					// Read contents
					if (tr.NodeType == XmlNodeType.Text)
					{
						// Text counts only while inside both tab_page and name, so each saved name
						// adds one tab in file order. An empty name element produces no Text node,
						// so that tab is not recreated and later tabs shift down one index.
						if (inTabPageElement && inNameElement)
						{
							string name = tr.Value;
							AddTab(name);
						}
					}
				}

			}
			catch (Exception ex)
			{
				PDebug.Tag(this, "Tab layout read from xml failed: " + ex.Message);
			}
		}


	}
}
