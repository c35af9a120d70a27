/*
 * The workflow editor. The left list is the node library (LibraryTreeView), the right list the
 * workflow (ProtocolTreeView). Once the workflow has nodes, the library lists only the nodes that
 * can be joined to the selected workflow node: an incoming icon marks a node that makes a product
 * the selected node still lacks (it is added upstream), an outgoing icon a node that takes the
 * selected node's product (it is added downstream). In the workflow list an incoming gray icon
 * marks an existing node that can feed the selected one; these are offered for Connect. Every change goes through
 * MainLogic, whose ProtocolChanged event lets the main window mark the workflow dirty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Application
{
    public class ProtocolEditorMainForm : Form
    {
        MainLogic mainLogic;
        LibraryTreeView libraryView;
        ProtocolTreeView protocolView;
        /// <summary>
        /// Passed to MainLogic with every node added here; it stays 0 until CurrentTabIndex is set.
        /// </summary>
        int currentTabIndex = 0;
        /// <summary>
        /// Set while the lists are rebuilt, so the selection events they raise are ignored.
        /// </summary>
        bool repainting = false;
        /// <summary>
        /// Workflow indices of the nodes listed in producerComboBox.
        /// </summary>
        List<int> producerIndices = new List<int>();

        /// <summary>
        /// Raised when the selected workflow node (Protocol.SelectedNodeIndex) changes.
        /// </summary>
        public event EventHandler SelectedNodeChanged;

        public ProtocolEditorMainForm(MainLogic mainLogic)
        {
            this.mainLogic = mainLogic;
            InitializeComponent();
            // The controls must exist before the views wrap them, and the views must exist before
            // Repaint uses them.
            DefineEditorViews();
            Repaint();
        }

        /// <summary>
        /// The tab of the main window that new nodes are placed on.
        /// </summary>
        public int CurrentTabIndex
        {
            set { currentTabIndex = value; }
        }

        /// <summary>
        /// Binds the two lists to the library and the workflow of MainLogic.
        /// </summary>
        public void DefineEditorViews()
        {
            libraryView = new LibraryTreeView(libraryTreeView, mainLogic.Protocol, mainLogic.NodeLibrary, mainLogic.CopyProtection);
            protocolView = new ProtocolTreeView(protocolTreeView, mainLogic.Protocol);
        }

        /// <summary>
        /// Rebuilds both lists around the selected workflow node; a workflow with nodes always has
        /// one selected.
        /// </summary>
        public void Repaint()
        {
            Protocol protocol = mainLogic.Protocol;
            // Clamps the selection: -1 for an empty workflow, 0 when it points outside the list.
            // For example, deleting node 0 while it is selected leaves -1, which becomes 0 here if
            // nodes remain.
            if (protocol.Length == 0)
            {
                protocol.SelectedNodeIndex = -1;
            }
            else if (protocol.SelectedNodeIndex < 0 || protocol.SelectedNodeIndex >= protocol.Length)
            {
                protocol.SelectedNodeIndex = 0;
            }
            // The views take index 0 for "none" on an empty workflow (they do not check for -1).
            int selectedIndex = Math.Max(protocol.SelectedNodeIndex, 0);

            // The flag stays set while both lists are refilled, so the AfterSelect events they
            // raise start no SelectNode or description update.
            repainting = true;
            protocolView.SelectedIndex = selectedIndex;
            protocolView.Repaint();
            libraryView.Repaint(selectedIndex, protocol.Length);
            repainting = false;

            // With an empty workflow there is no node, so the name box, Rename and Delete are
            // disabled.
            Node node = (protocol.Length == 0) ? null : protocol.NodeList.Nodes[selectedIndex];
            customNameTextBox.Text = (node == null) ? string.Empty : node.CustomName;
            customNameTextBox.Enabled = renameButton.Enabled = deleteButton.Enabled = (node != null);
            producerComboBox.Items.Clear();
            producerIndices.Clear();
            // The producer list is read back from the rebuilt workflow list. Each row that got the
            // IncommingGray icon is offered, and its row index is stored in producerIndices at the
            // same position as its combo entry.
            for (int i = 0; i < protocolTreeView.Nodes.Count; i++)
            {
                if (protocolTreeView.Nodes[i].ImageIndex == (int)ProtocolTreeView.IconType.IncommingGray)
                {
                    producerComboBox.Items.Add(protocolTreeView.Nodes[i].Text);
                    producerIndices.Add(i);
                }
            }
            if (producerComboBox.Items.Count > 0)
            {
                // The first candidate is preselected so Connect works without opening the list.
                producerComboBox.SelectedIndex = 0;
            }
            producerComboBox.Enabled = connectButton.Enabled = (producerComboBox.Items.Count > 0);
            // Called after the flag is cleared, so the description matches the library row
            // selected after the rebuild.
            ShowLibraryDescription();
        }

        public void GiveFocusToProtocolList()
        {
            protocolTreeView.Focus();
        }

        /// <summary>
        /// Selects a workflow node, as a click on it in the list does.
        /// </summary>
        public void SelectNode(int index)
        {
            // An out-of-range index changes nothing and raises no SelectedNodeChanged.
            if (index < 0 || index >= mainLogic.Protocol.Length)
            {
                return;
            }
            // The index is stored first; Repaint then clamps it and rebuilds the lists. The event
            // comes last, so listeners see the final selection.
            mainLogic.Protocol.SelectedNodeIndex = index;
            Repaint();
            FireSelectedNodeChanged();
        }

        public void DeleteNode(int index)
        {
            if (index < 0 || index >= mainLogic.Protocol.Length)
            {
                return;
            }
            // A selection at or after the deleted index is lowered by one. With five nodes,
            // selected 3, deleting 1 gives 2. Deleting the selected node itself selects the one
            // before it. Deleting node 0 while it is selected gives -1, which Repaint turns into
            // 0.
            mainLogic.DeleteNodeAtIndex(index);
            if (mainLogic.Protocol.SelectedNodeIndex >= index)
            {
                mainLogic.Protocol.SelectedNodeIndex = mainLogic.Protocol.SelectedNodeIndex - 1;
            }
            Repaint();
            FireSelectedNodeChanged();
        }

        /// <summary>
        /// Selects the node and puts the cursor in its custom name box; Rename stores the name.
        /// </summary>
        public void CustomName(int index)
        {
            // SelectNode ignores a bad index, but the form is still activated and the name box
            // focused.
            SelectNode(index);
            Activate();
            customNameTextBox.Focus();
            customNameTextBox.SelectAll();
        }

        private void FireSelectedNodeChanged()
        {
            if (SelectedNodeChanged != null)
            {
                SelectedNodeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds the selected library node: alone to an empty workflow, else joined to the selected
        /// workflow node as its icon says. The new node becomes the selected one.
        /// </summary>
        private void AddSelectedLibraryNode()
        {
            TreeNode item = libraryTreeView.SelectedNode;
            if (item == null)
            {
                return;
            }
            // The library list shows a filtered subset, so the row index is mapped through
            // NodeIndices to the library index. The key names the node type for the connect calls.
            int libraryIndex = libraryView.NodeIndices[item.Index];
            string key = mainLogic.NodeLibrary.NodeList.Nodes[libraryIndex].Key;
            Protocol protocol = mainLogic.Protocol;
            int selectedIndex = protocol.SelectedNodeIndex;

            // An empty workflow takes the node alone whatever its icon, and the node becomes node
            // 0.
            if (protocol.Length == 0)
            {
                mainLogic.AppendNodeFromLibraryIndex((uint)libraryIndex, currentTabIndex);
                protocol.SelectedNodeIndex = 0;
            }
            else if (item.ImageIndex == (int)LibraryTreeView.IconType.IncommingGray)
            {
                // The new producer is inserted in front of the selected node.
                mainLogic.ConnectNodeAtIndexToKeyedProducer(selectedIndex, key, currentTabIndex);
            }
            else if (item.ImageIndex == (int)LibraryTreeView.IconType.OutgoingGray)
            {
                int receiverIndex;
                // MainLogic reports where the new receiver was placed, and the selection moves to
                // it. The incoming case above leaves SelectedNodeIndex as it was.
                mainLogic.ConnectNodeAtIndexToKeyedReceiver(selectedIndex, key, currentTabIndex, out receiverIndex);
                protocol.SelectedNodeIndex = receiverIndex;
            }
            else
            {
                // Any other icon, including the coloured Incomming and Outgoing ones, is not
                // offered as a join here. The attempt is only logged; nothing is repainted and no
                // event is raised.
                PDebug.Tag(this, "Library node " + key + " cannot be joined to the selected node");
                return;
            }
            Repaint();
            FireSelectedNodeChanged();
        }

        /// <summary>
        /// Links the workflow node chosen in the producer list as a producer of the selected node.
        /// </summary>
        private void ConnectToExistingProducer()
        {
            if (producerComboBox.SelectedIndex < 0)
            {
                return;
            }
            // The combo position maps to the workflow index stored by the same Repaint that filled
            // the combo.
            int producerIndex = producerIndices[producerComboBox.SelectedIndex];
            int receiverIndex = mainLogic.Protocol.SelectedNodeIndex;
            // The receiver index is passed by ref because MainLogic can change it while linking;
            // the returned value is what gets selected.
            mainLogic.ConnectNodeAtIndexToExistingProducer(ref receiverIndex, producerIndex);
            mainLogic.Protocol.SelectedNodeIndex = receiverIndex;
            Repaint();
            FireSelectedNodeChanged();
        }

        private void ShowLibraryDescription()
        {
            TreeNode item = libraryTreeView.SelectedNode;
            // Uses the same NodeIndices mapping as AddSelectedLibraryNode; the text is empty while
            // no library row is selected.
            descriptionLabel.Text = (item == null) ? string.Empty
                : mainLogic.NodeLibrary.NodeList.Nodes[libraryView.NodeIndices[item.Index]].Description;
        }

        #region Event handlers

        private void protocolTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!repainting && e.Node != null)
            {
                // The list is rebuilt after the click is done with it.
                int index = e.Node.Index;
                // BeginInvoke defers SelectNode until the TreeView has finished with the
                // selection; otherwise Repaint would clear and refill the list inside its own
                // event. The index is copied first because e.Node belongs to the list being
                // rebuilt.
                BeginInvoke(new MethodInvoker(delegate { SelectNode(index); }));
            }
        }

        private void protocolTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Takes the same path as the Delete button; DeleteNode ignores the -1 of an empty
                // workflow.
                DeleteNode(mainLogic.Protocol.SelectedNodeIndex);
            }
        }

        private void libraryTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!repainting)
            {
                ShowLibraryDescription();
            }
        }

        private void libraryTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The double-clicked row is selected first, so AddSelectedLibraryNode reads that row
            // and not the earlier selection.
            libraryTreeView.SelectedNode = e.Node;
            AddSelectedLibraryNode();
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            AddSelectedLibraryNode();
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            ConnectToExistingProducer();
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            DeleteNode(mainLogic.Protocol.SelectedNodeIndex);
        }

        private void renameButton_Click(object sender, EventArgs e)
        {
            int index = mainLogic.Protocol.SelectedNodeIndex;
            // The lists are rebuilt after the rename. No SelectedNodeChanged is raised, because
            // the selection stays the same.
            mainLogic.SetNodeCustomName(index, customNameTextBox.Text);
            Repaint();
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ImageList iconImageList;
        private SplitContainer splitContainer1;
        private GroupBox libraryGroupBox;
        private TreeView libraryTreeView;
        private Label descriptionLabel;
        private Button addButton;
        private GroupBox workflowGroupBox;
        private TreeView protocolTreeView;
        private Panel workflowButtonPanel;
        private Label customNameLabel;
        private TextBox customNameTextBox;
        private Button renameButton;
        private ComboBox producerComboBox;
        private Button connectButton;
        private Button deleteButton;

        protected override void Dispose(bool disposing)
        {
            // Only components, which holds the ImageList, is disposed here; base.Dispose disposes
            // the controls in Controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.iconImageList = new System.Windows.Forms.ImageList(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.libraryGroupBox = new System.Windows.Forms.GroupBox();
            this.libraryTreeView = new System.Windows.Forms.TreeView();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.addButton = new System.Windows.Forms.Button();
            this.workflowGroupBox = new System.Windows.Forms.GroupBox();
            this.protocolTreeView = new System.Windows.Forms.TreeView();
            this.workflowButtonPanel = new System.Windows.Forms.Panel();
            this.customNameLabel = new System.Windows.Forms.Label();
            this.customNameTextBox = new System.Windows.Forms.TextBox();
            this.renameButton = new System.Windows.Forms.Button();
            this.producerComboBox = new System.Windows.Forms.ComboBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.libraryGroupBox.SuspendLayout();
            this.workflowGroupBox.SuspendLayout();
            this.workflowButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // iconImageList: Empty, Incomming, IncommingGray, Outgoing, OutgoingGray (IconType order)
            // 
            this.iconImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.iconImageList.Images.Add(MakeIcon(Color.Transparent, true));
            this.iconImageList.Images.Add(MakeIcon(Color.ForestGreen, true));
            this.iconImageList.Images.Add(MakeIcon(Color.DarkGray, true));
            this.iconImageList.Images.Add(MakeIcon(Color.RoyalBlue, false));
            this.iconImageList.Images.Add(MakeIcon(Color.DarkGray, false));
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.libraryGroupBox);
            this.splitContainer1.Panel2.Controls.Add(this.workflowGroupBox);
            this.splitContainer1.Size = new System.Drawing.Size(624, 441);
            this.splitContainer1.SplitterDistance = 300;
            // 
            // libraryGroupBox
            // 
            this.libraryGroupBox.Controls.Add(this.libraryTreeView);
            this.libraryGroupBox.Controls.Add(this.descriptionLabel);
            this.libraryGroupBox.Controls.Add(this.addButton);
            this.libraryGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.libraryGroupBox.Name = "libraryGroupBox";
            this.libraryGroupBox.Text = "Library";
            // 
            // libraryTreeView
            // 
            this.libraryTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.libraryTreeView.HideSelection = false;
            this.libraryTreeView.ImageList = this.iconImageList;
            this.libraryTreeView.Name = "libraryTreeView";
            this.libraryTreeView.ShowLines = false;
            this.libraryTreeView.ShowRootLines = false;
            this.libraryTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.libraryTreeView_AfterSelect);
            this.libraryTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.libraryTreeView_NodeMouseDoubleClick);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(294, 48);
            // 
            // addButton
            // 
            this.addButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(294, 26);
            this.addButton.Text = "Add to workflow";
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // workflowGroupBox
            // 
            this.workflowGroupBox.Controls.Add(this.protocolTreeView);
            this.workflowGroupBox.Controls.Add(this.workflowButtonPanel);
            this.workflowGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workflowGroupBox.Name = "workflowGroupBox";
            this.workflowGroupBox.Text = "Workflow";
            // 
            // protocolTreeView
            // 
            this.protocolTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.protocolTreeView.HideSelection = false;
            this.protocolTreeView.ImageList = this.iconImageList;
            this.protocolTreeView.Name = "protocolTreeView";
            this.protocolTreeView.ShowLines = false;
            this.protocolTreeView.ShowRootLines = false;
            this.protocolTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.protocolTreeView_AfterSelect);
            this.protocolTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.protocolTreeView_KeyDown);
            // 
            // workflowButtonPanel
            // 
            this.workflowButtonPanel.Controls.Add(this.customNameLabel);
            this.workflowButtonPanel.Controls.Add(this.customNameTextBox);
            this.workflowButtonPanel.Controls.Add(this.renameButton);
            this.workflowButtonPanel.Controls.Add(this.producerComboBox);
            this.workflowButtonPanel.Controls.Add(this.connectButton);
            this.workflowButtonPanel.Controls.Add(this.deleteButton);
            this.workflowButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.workflowButtonPanel.Name = "workflowButtonPanel";
            this.workflowButtonPanel.Size = new System.Drawing.Size(314, 92);
            // 
            // customNameLabel
            // 
            this.customNameLabel.Location = new System.Drawing.Point(4, 8);
            this.customNameLabel.Name = "customNameLabel";
            this.customNameLabel.Size = new System.Drawing.Size(84, 20);
            this.customNameLabel.Text = "Custom name:";
            // 
            // customNameTextBox
            // 
            this.customNameTextBox.Location = new System.Drawing.Point(90, 5);
            this.customNameTextBox.Name = "customNameTextBox";
            this.customNameTextBox.Size = new System.Drawing.Size(140, 20);
            // 
            // renameButton
            // 
            this.renameButton.Location = new System.Drawing.Point(236, 3);
            this.renameButton.Name = "renameButton";
            this.renameButton.Size = new System.Drawing.Size(72, 24);
            this.renameButton.Text = "Rename";
            this.renameButton.Click += new System.EventHandler(this.renameButton_Click);
            // 
            // producerComboBox
            // 
            this.producerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.producerComboBox.Location = new System.Drawing.Point(4, 35);
            this.producerComboBox.Name = "producerComboBox";
            this.producerComboBox.Size = new System.Drawing.Size(226, 21);
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(236, 33);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(72, 24);
            this.connectButton.Text = "Connect";
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new System.Drawing.Point(4, 63);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(304, 24);
            this.deleteButton.Text = "Delete node";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // ProtocolEditorMainForm
            // 
            this.AcceptButton = this.renameButton;
            this.ClientSize = new System.Drawing.Size(624, 441);
            this.Controls.Add(this.splitContainer1);
            this.MinimumSize = new System.Drawing.Size(480, 320);
            this.Name = "ProtocolEditorMainForm";
            this.ShowInTaskbar = false;
            this.Text = "Workflow Editor";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.libraryGroupBox.ResumeLayout(false);
            this.workflowGroupBox.ResumeLayout(false);
            this.workflowButtonPanel.ResumeLayout(false);
            this.workflowButtonPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A small triangle pointing right (incoming) or left (outgoing) in the given colour.
        /// </summary>
        private static Bitmap MakeIcon(Color color, bool pointsRight)
        {
            // A new Bitmap is 32-bit ARGB with every pixel transparent, so only the triangle
            // shows. With Color.Transparent nothing is drawn, so the Empty icon stays blank.
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Brush brush = new SolidBrush(color))
            {
                // The points (3,3), (13,8) and (3,13) make a triangle whose tip is on the middle
                // row at the right; the other set mirrors it to point left.
                g.FillPolygon(brush, pointsRight
                    ? new Point[] { new Point(3, 3), new Point(13, 8), new Point(3, 13) }
                    : new Point[] { new Point(13, 3), new Point(3, 8), new Point(13, 13) });
            }
            return bitmap;
        }

        #endregion
    }
}
