/*
 * Provides the shared Windows Forms panel that every workflow step's display derives from, plus a
 * static factory that picks the concrete panel class from a library name and a step key. Derived
 * panels override the empty *_OnGuiThread hooks. The public wrappers here use Invoke to run those
 * hooks on the GUI thread, so logic on worker threads can refresh, reset, enable or configure the
 * panel. Mouse handlers on the node itself and on its title label share isMouseDown, startX/startY
 * and outlineRectangle. With them they draw an on-screen outline while the user resizes from the
 * bottom-right corner or drags by the title, and apply the new size or position on release.
 * Select, delete and rename requests are not carried out here; they are raised as NewCommand
 * events carrying the node's HashKey for the owner to act on.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Nodes.Gui;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class BaseNodeGui : System.Windows.Forms.UserControl, INodeUi
    {

        #region Instance variables
        /// <summary>
        /// Height in pixels of the strip that OnResize leaves free below the content panel. The
        /// title label and content panel cover the rest of the node, so mouse events on the node
        /// itself mostly come from this strip. The single-argument edge tests also use it as their
        /// tolerance.
        /// </summary>
        private const int delta = 9;            // Distance from edge which is resize-able
        /// <summary>
        /// Tolerance for the corner tests. With Width 513 and Height 425, IsNearSECorner accepts x
        /// from 493 to 533 and y from 405 to 445.
        /// </summary>
        private const int cornerLength = 20;    // Distance from the corner which is resize-able

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label titleLabel;
        /// <summary>
        /// Protected so derived panels can place their own controls in it; OnResize keeps it
        /// filling the node below the title bar.
        /// </summary>
        protected System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem supToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem thereToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem customNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem AdvancedSettingsToolStripMenuItem;

        /// <summary>
        /// Read by OnPaint to draw the grip and by SetResizeHandling to attach or detach the resize
        /// handlers. Change it through IsResizable so both stay in step.
        /// </summary>
        protected bool isResizeable = true;
        /// <summary>
        /// The tab this node sits on; currentTabIndex below is the tab currently shown, and
        /// UpdateDisplay only runs while the two are equal. Both start at -1, so a node given no
        /// tab keeps refreshing until a tab index is set.
        /// </summary>
        private int tabPageIndex = -1;
        private int currentTabIndex = -1;
        /// <summary>
        /// Identifier passed in every NewCommand event; it stays -1 until CreateNodeGui or the
        /// HashKey setter assigns one.
        /// </summary>
        private int hashKey = -1;

        /// <summary>
        /// Events that this control fire
        /// </summary>
        private EventHandler settingsChanged;
        /// <summary>
        /// The accessors store handlers in the private delegate field so FireSettingsChanged can
        /// invoke it directly.
        /// </summary>
        public event EventHandler SettingsChanged
        {
            add { settingsChanged += value; }
            remove { settingsChanged -= value; }
        }

        /// <summary>
        /// Command events for communicating with parent/controller
        /// </summary>
        private NodeGuiCommandHandler newCommand;
        /// <summary>
        /// Raised for Select, Delete and CustomName requests. The node does not act on them itself;
        /// the subscriber does.
        /// </summary>
        public event NodeGuiCommandHandler NewCommand
        {
            add { newCommand += value; }
            remove { newCommand -= value; }
        }

        private delegate void MethodInvoker2(string name, NodeLayoutInfo layoutInfo);
        /// <summary>
        /// Delegate types matching the signatures of the message-box helpers, so those helpers can
        /// pass themselves to Invoke.
        /// </summary>
        private delegate bool MethodInvokerPassStringReturnBool(string text);
        private delegate void MethodInvokerString(string text);
        /// <summary>
        /// Signature of NewCommand subscribers; the event args are built from the node's hashKey
        /// and the command type.
        /// </summary>
        public delegate void NodeGuiCommandHandler(object sender, NodeGuiCommandEventArgs e);

        /// <summary>
        /// Controller ... needed to obtain node info like data ID numbers, ...
        /// </summary>
        protected BaseNodeLogic nodeLogic;

        protected bool isActive;			// Mouse is within borders

        /// <summary>
        /// Coordinate used for resizing and moving.
        /// </summary>
        private int startX, startY;
        /// <summary>
        /// Screen position of the mouse at the last title-bar move. Each move offsets the outline
        /// by the distance from this point and then replaces it.
        /// </summary>
        private Point currentPoint;
        /// <summary>
        /// Screen-coordinate frame drawn with ControlPaint.DrawReversibleFrame during a resize or
        /// drag. That drawing inverts screen pixels, so drawing the same rectangle a second time
        /// erases it. Every change therefore draws it once at the old value and once at the new.
        /// </summary>
        private Rectangle outlineRectangle;

        /// <summary>
        /// Shared by the resize and title-drag handlers: set on a left press and cleared on
        /// release. It switches BaseNodeGui_MouseMove from cursor feedback to outline resizing.
        /// </summary>
        private bool isMouseDown;
        private bool isMouseInResizeArea;
        /// <summary>
        /// Records whether the resize mouse handlers are attached, so SetResizeHandling never
        /// attaches them twice or detaches ones that are not attached.
        /// </summary>
        private bool resizeHandlingIsDefined;
        /// <summary>
        /// Copy of the minimum size that the resize drag clamps to; MinimumGuiSize writes both this
        /// field and the control's MinimumSize.
        /// </summary>
        private Size minimumSize;
        /// <summary>
        /// Holds only the most recently shown progress dialog, which is the one
        /// CloseProgressMessageBox closes.
        /// </summary>
        private ProgressDialog progDialog;
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// components owns the context menu strip, so disposing it releases the menu; base.Dispose
        /// then handles the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the title label, the context menu and the content panel. The title label is 4000
        /// pixels wide so it spans any node width and is clipped by the node. The context menu is
        /// attached only to the title label. Clicks on the content panel go to the same
        /// bring-to-front handlers as clicks on the node itself.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.titleLabel = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.supToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.thereToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.customNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.AdvancedSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.BackColor = System.Drawing.Color.Silver;
            this.titleLabel.ContextMenuStrip = this.contextMenuStrip1;
            this.titleLabel.Location = new System.Drawing.Point(0, 0);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(4000, 18);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "label1";
            this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.titleLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseMove);
            this.titleLabel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseClick);
            this.titleLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseDown);
            this.titleLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TitleLabel_MouseUp);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.supToolStripMenuItem,
            this.thereToolStripMenuItem,
            this.toolStripSeparator1,
            this.deleteToolStripMenuItem,
            this.customNameToolStripMenuItem,
            this.toolStripMenuItem2,
            this.AdvancedSettingsToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip1.Size = new System.Drawing.Size(191, 148);
            // 
            // supToolStripMenuItem
            // 
            this.supToolStripMenuItem.Name = "supToolStripMenuItem";
            this.supToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.supToolStripMenuItem.Text = "Maximize";
            this.supToolStripMenuItem.Click += new System.EventHandler(this.supToolStripMenuItem_Click);
            // 
            // thereToolStripMenuItem
            // 
            this.thereToolStripMenuItem.Name = "thereToolStripMenuItem";
            this.thereToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.thereToolStripMenuItem.Text = "Minimize";
            this.thereToolStripMenuItem.Click += new System.EventHandler(this.thereToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(187, 6);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // customNameToolStripMenuItem
            // 
            this.customNameToolStripMenuItem.Name = "customNameToolStripMenuItem";
            this.customNameToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.customNameToolStripMenuItem.Text = "Custom Name";
            this.customNameToolStripMenuItem.Click += new System.EventHandler(this.customNameToolStripMenuItem_Click);
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.contentPanel.BackColor = System.Drawing.SystemColors.Control;
            this.contentPanel.Location = new System.Drawing.Point(0, 19);
            this.contentPanel.Margin = new System.Windows.Forms.Padding(0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(513, 388);
            this.contentPanel.TabIndex = 1;
            this.contentPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseDoubleClick);
            this.contentPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseClick);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(187, 6);
            // 
            // AdvancedSettingsToolStripMenuItem
            // 
            this.AdvancedSettingsToolStripMenuItem.Name = "AdvancedSettingsToolStripMenuItem";
            this.AdvancedSettingsToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            this.AdvancedSettingsToolStripMenuItem.Text = "Advanced Settings ...";
            this.AdvancedSettingsToolStripMenuItem.Click += new System.EventHandler(this.AdvancedSettingsToolStripMenuItem_Click);
            // 
            // BaseNodeGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.titleLabel);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "BaseNodeGui";
            this.Size = new System.Drawing.Size(513, 425);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseDoubleClick);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseClick);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Startup

        /// <summary>
        /// Leaves nodeLogic null; only the other constructor sets it.
        /// </summary>
        public BaseNodeGui()
        {
            CommonInitialization();
        }

        /// <summary>
        /// The layout is built first; a null nodeLogic then ends construction with the exception
        /// that PDebug.Ex returns.
        /// </summary>
        public BaseNodeGui(BaseNodeLogic nodeLogic)
        {
            CommonInitialization();

            if( nodeLogic == null )
                throw PDebug.Ex("BaseNodeLogic", "nodeLogic is null");

            this.nodeLogic = nodeLogic;
        }

        private void CommonInitialization()
        {
            // Must run first, because the handlers and layout code below use titleLabel and
            // contentPanel, which it creates.
            InitializeComponent();

            // Fixes flickering on resize.
            SetStyle(ControlStyles.DoubleBuffer, true);
            // ResizeRedraw makes every resize repaint the whole control, so OnPaint redraws the
            // grip at the new bottom-right corner instead of leaving the old one on screen.
            SetStyle(ControlStyles.ResizeRedraw, true);

            // Copies the MinimumSize in force now. A later direct assignment to MinimumSize is not
            // seen by the resize drag, which reads this copy.
            minimumSize = MinimumSize;
            // isResizeable is already true from its field initializer, so this attaches the resize
            // mouse handlers.
            InitializeHandlers();
            ResizeRedraw = true;
        }

        /// <summary>
        /// Invoke blocks the caller until the GUI thread has run this same method with the same
        /// message. The box is therefore always shown on the GUI thread and owned by this control.
        /// </summary>
        public void WarningMessageBox(String message)
        {
            if (InvokeRequired)
            {
                object[] args = { message };
                Invoke(new MethodInvokerString(WarningMessageBox), args);
            }
            else
                MessageBox.Show(this, message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        /// <summary>
        /// Same marshalling as WarningMessageBox, with an information icon and caption.
        /// </summary>
        public void InformationMessageBox(String message)
        {
            if (InvokeRequired)
            {
                object[] args = { message };
                Invoke(new MethodInvokerString(InformationMessageBox), args);
            }
            else
                MessageBox.Show(this, message, "Please Note", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// From another thread the call is run again on the GUI thread through Invoke, whose object
        /// result is the boxed bool from that run. Closing the box any way other than Yes gives
        /// false.
        /// </summary>
        public bool YesNoMessageBox(String message)
        {
            if (InvokeRequired)
            {
                object[] args = { message };
                return (bool)Invoke(new MethodInvokerPassStringReturnBool(YesNoMessageBox), args);
            }

            // GUI Thread
            DialogResult result = MessageBox.Show(this, message, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (result == System.Windows.Forms.DialogResult.Yes)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Shows the dialog modelessly, so the caller carries on while it is open. A second call
        /// replaces the stored reference.
        /// </summary>
        public void ShowProgressMessageBox(String message)
        {
            if (InvokeRequired)
            {
                object[] args = { message };
                Invoke(new MethodInvokerString(ShowProgressMessageBox), args);
            }
            else
            {
                progDialog = new ProgressDialog(message);
                progDialog.Show();
            }
        }

        /// <summary>
        /// Does nothing if no progress dialog was ever shown.
        /// </summary>
        public void CloseProgressMessageBox()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(CloseProgressMessageBox));
            else
            {
                if (progDialog != null)
                    progDialog.Close();
            }
        }
        /// <summary>
        /// Unlike the other public methods it changes the label without marshalling, so it has to
        /// be called on the GUI thread. Producer gives light blue, Receiver green, and ManualMode
        /// the system highlight colours; ManualMode also raises the node above its siblings. Any
        /// other state restores the silver default from InitializeComponent.
        /// </summary>
        public void UpdateTitlebarColor(Node.State state)
        {
            if (state == Node.State.Producer)
            {
                titleLabel.BackColor = Color.LightSkyBlue;
                titleLabel.ForeColor = Color.Black;
            }
            else if (state == Node.State.Receiver)
            {
                titleLabel.BackColor = Color.LawnGreen;
                titleLabel.ForeColor = Color.Black;
            }
            else if (state == Node.State.ManualMode)
            {
                titleLabel.BackColor = SystemColors.Highlight;
                titleLabel.ForeColor = SystemColors.HighlightText;
                BringToFront();
            }
            else
            {
                titleLabel.BackColor = Color.Silver;
                titleLabel.ForeColor = Color.Black;
            }
        }

        public int HashKey
        {
            get { return hashKey; }
            set { hashKey = value; }
        }

        /// <summary>
        /// Setting Size fires OnResize, which lays out the content panel again. The tab index
        /// decides whether later UpdateDisplay calls reach the GUI.
        /// </summary>
        public void ConfigureLayout(NodeLayoutInfo layoutInfo)
        {
            if (layoutInfo == null)
                throw PDebug.Ex(this, "layoutInfo is null");

            Location = new Point(layoutInfo.X, layoutInfo.Y);
            Size = new Size(layoutInfo.Width, layoutInfo.Height);
            TabPageIndex = layoutInfo.TabPageIndex;
        }

        public int CurrentTabIndex
        {
            get { return currentTabIndex; }
        }

        /// <summary>
        /// Repeating the current index returns at once. Example: for a node on tab 2, switching
        /// from tab 0 to 2 refreshes it, switching to 2 again does nothing, and switching to 1 only
        /// records the index.
        /// </summary>
        public void SetCurrentTabIndex(int index)
        {
            if (currentTabIndex == index)
                return;

            currentTabIndex = index;

            if (tabPageIndex == currentTabIndex)
                UpdateDisplay();
        }


        #endregion

        #region Command Requests

        /// <summary>
        /// Does nothing when no handler is attached; derived panels call it to report a settings
        /// change.
        /// </summary>
        protected void FireSettingsChanged()
        {
            if (settingsChanged != null)
                settingsChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Each command event carries hashKey so the subscriber can tell which node asked; the
        /// node's own state is not changed.
        /// </summary>
        protected void FireSelectCommand()
        {
            if (newCommand != null)
                newCommand(this, new NodeGuiCommandEventArgs(hashKey, NodeGuiCommandEventArgs.Type.Select));
        }
        protected void FireDeleteCommand()
        {
            if (newCommand != null)
                newCommand(this, new NodeGuiCommandEventArgs(hashKey, NodeGuiCommandEventArgs.Type.Delete));
        }

        protected void FireCustomNameCommand()
        {
            if (newCommand != null)
                newCommand(this, new NodeGuiCommandEventArgs(hashKey, NodeGuiCommandEventArgs.Type.CustomName));
        }
        #endregion

        #region Flush Updates

        /// <summary>
        /// Called on Gui Thread only!!!!
        /// </summary>
        protected virtual void EnableControls_OnGuiThread()
        {
        }

        /// <summary>
        /// Called on Gui Thread only!!!!
        /// </summary>
        protected virtual void FlushModifications_OnGuiThread()
        {
        }

        /// <summary>
        /// Can be called from any thread
        /// </summary>
        public void FlushModifications()
        {
            // Invoke waits until the GUI thread has run the override, so the changes are applied
            // by the time FlushModifications returns.
            if (InvokeRequired)
                Invoke(new MethodInvoker(FlushModifications_OnGuiThread));
            else
                FlushModifications_OnGuiThread();
        }

        /// <summary>
        /// Can be called from any thread
        /// </summary>
        public void EnableControls()
        {
            // The method invokes itself, so the marshalled call takes the else branch on the GUI
            // thread. It re-enables Delete and Custom Name in the menu before the derived hook
            // runs; the other menu items are never disabled.
            if (InvokeRequired)
                Invoke(new MethodInvoker(EnableControls));
            else
            {
                EnableContextMenu_OnGuiThread();
                EnableControls_OnGuiThread();
            }
        }

        /// <summary>
        /// Can be called from any thread
        /// </summary>
        public void DisableControls()
        {
            // Mirror of EnableControls: disables Delete and Custom Name, then calls the derived
            // hook.
            if (InvokeRequired)
                Invoke(new MethodInvoker(DisableControls));
            else
            {
                DisableContextMenu_OnGuiThread();
                DisableControls_OnGuiThread();
            }
        }

        /// <summary>
        /// Called on Gui Thread only!!!!
        /// </summary>
        private void EnableContextMenu_OnGuiThread()
        {
            deleteToolStripMenuItem.Enabled = true;
            customNameToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Called on Gui Thread only!!!!
        /// </summary>
        private void DisableContextMenu_OnGuiThread()
        {
            deleteToolStripMenuItem.Enabled = false;
            customNameToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// Called on Gui Thread only!!!!
        /// </summary>
        protected virtual void DisableControls_OnGuiThread()
        {
        }
        #endregion

        #region Paint

        /// <summary>
        /// Places the content panel directly under the title and leaves a delta-high strip at the
        /// bottom. Example: client height 400 and title height 18 give a panel 373 pixels high
        /// starting at y 18.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            int x = 0;

            int y = titleLabel.Height;
            contentPanel.Location = new Point(x, y);

            int h = this.ClientRectangle.Height - titleLabel.Height - delta;
            int w = this.ClientRectangle.Width;
            contentPanel.Size = new Size(w, h);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            // Fills the whole client area first. The content panel and title label paint over it,
            // leaving the bottom strip and the grip visible.
            g.FillRectangle(SystemBrushes.Control, this.ClientRectangle);

            if (isResizeable)
            {	// Displays the resizing markings in the bottom right corner
                // Change starting point for custom offset.
                int[] delta = { 12, 9, 6 };
                // The local delta array hides the class constant here. Its values 12, 9 and 6 are
                // the grip line offsets from the corner, not the resize tolerance. With Width 513
                // and Height 425, x2 is 512 and y2 is 424, so the first line runs from (500, 424)
                // to (512, 412).
                int x2 = this.Width - 1;
                int y2 = this.Height - 1;

                // bottom
                Point[] pt1 = { new Point(x2 - delta[0], y2), new Point(x2 - delta[1], y2), new Point(x2 - delta[2], y2) };

                // right
                Point[] pt2 = { new Point(x2, y2 - delta[0]), new Point(x2, y2 - delta[1]), new Point(x2, y2 - delta[2]) };

                // The pen is created on every paint and disposed after the loop.
                Pen p = new Pen(SystemBrushes.ControlDark);
                for (int i = 0; i < pt1.Length; i++)
                {
                    // Each line joins a point on the bottom edge to the point the same distance up
                    // the right edge, forming three diagonal strokes.
                    g.DrawLine(p, pt1[i], pt2[i]);
                }
                p.Dispose();
            }
        }

        /// <summary>
        /// Marshals to the override, which is empty here. Unlike UpdateDisplay, ResetDisplay has no
        /// tab check.
        /// </summary>
        public void ResetDisplay()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(ResetDisplay_OnGuiThread));
            else
                ResetDisplay_OnGuiThread();
        }
        protected virtual void ResetDisplay_OnGuiThread()
        {
        }

        /// <summary>
        /// Skipped entirely for nodes on a hidden tab, before any marshalling, so worker threads
        /// pay no Invoke cost for them. SetCurrentTabIndex calls it again when the tab becomes
        /// visible.
        /// </summary>
        public void UpdateDisplay()
        {
            // If this node is an inactive tab, don't bother updating
            if (tabPageIndex != currentTabIndex)
                return;

            if (InvokeRequired)
                Invoke(new MethodInvoker(UpdateDisplay_OnGuiThread));
            else
                UpdateDisplay_OnGuiThread();
        }
        protected virtual void UpdateDisplay_OnGuiThread()
        {
        }
        #endregion

        #region Settings

        /// <summary>
        /// Runs the derived SetSettings_OnGuiThread on the GUI thread and waits for it to finish.
        /// </summary>
        public void SetSettings()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(SetSettings_OnGuiThread));
            else
                SetSettings_OnGuiThread();
        }
        protected virtual void SetSettings_OnGuiThread()
        {
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The getter returns the label text as stored, so ampersands come back doubled.
        /// </summary>
        public string Title
        {
            get
            {
                return titleLabel.Text;
            }

            // Transforms & (reserved for mnuemonic characters) to && (used for unmasking the
            // & in Label.Text)
            set
            {
                // A null title clears the label instead of being escaped.
                if (value == null)
                {
                    titleLabel.Text = null;
                    return;
                }

                StringBuilder input = new StringBuilder();

                // Each '&' is doubled so the label shows it instead of treating it as a mnemonic
                // prefix. Example: 'Raw & Filtered' is stored as 'Raw && Filtered' and displayed
                // as 'Raw & Filtered', but Title then returns the stored form.
                for (int i = 0; i < value.Length; i++)
                {
                    input.Append(value[i]);
                    if (value[i] == '&')
                    {
                        input.Append('&');
                    }
                }
                titleLabel.Text = input.ToString();
            }
        }

        /// <summary>
        /// This is used by the Layout class to help define what the minimum size of the object should be.
        /// </summary>
        public Size MinimumGuiSize
        {
            get { return minimumSize; }
            // Writes both the field used by the resize drag and the control's MinimumSize.
            // WinForms applies MinimumSize to later Size changes, and the Minimize menu item
            // shrinks to it.
            set
            {
                minimumSize = value;
                MinimumSize = minimumSize;
            }
        }

        /// <summary>
        /// Makes the node resizeable or not.
        /// </summary>
        public bool IsResizable
        {
            get { return isResizeable; }
            // Attaching or detaching the resize handlers, then repainting, keeps the mouse
            // behaviour and the drawn grip in line with the new value.
            set
            {
                isResizeable = value;
                SetResizeHandling();
                Invalidate();
            }
        }

        /// <summary>
        /// Returns the tab that this Node belongs to. Used for Gui visibility management.
        /// </summary>
        public int TabPageIndex
        {
            // Set by ConfigureLayout from the stored layout; changing it does not refresh the
            // display by itself.
            get { return tabPageIndex; }
            set { tabPageIndex = value; }
        }
        #endregion

        #region Factory method

        /// <summary>
        /// Creates the Gui for a node of the given library and key.
        /// </summary>
        /// <param name="libraryName">Library the node belongs to.</param>
        /// <param name="nodeKey">Type of node desired.</param>
        /// <param name="nodeLogic">Logic of the node.</param>
        /// <param name="hashKey">Hash key assigned to the Gui.</param>
        /// <returns></returns>
        public static BaseNodeGui CreateNodeGui(string libraryName, string nodeKey, BaseNodeLogic nodeLogic, int hashKey)
        {
            // Unknown library names throw here; the chosen builder throws for unknown keys.
            BaseNodeGui node = null;

            switch (libraryName)
            {
                case "cake_baking":
                    node = CreateCakeNodeGui(nodeKey, nodeLogic);
                    break;
                case "electrophysiology":
                    node = CreateSpikeNodeGui(nodeKey, nodeLogic);
                    break;
                default:
                    throw PDebug.Ex("LayoutContainerModel", "Unknown library name");
            }
            // The hash key is set only after construction, so it is still -1 while the derived
            // constructor runs.
            node.HashKey = hashKey;

            return node;
        }

        /// <summary>
        /// Recognises two keys but builds no panel for them and returns null; any other key throws.
        /// </summary>
        private static BaseNodeGui CreateCakeNodeGui(string key, BaseNodeLogic nodeLogic)
        {
            BaseNodeGui node = null;

            switch (key)
            {
                /* Node Guis for the cake_baking library are no longer available. */
                case "mix_cookie_dough":
                case "mix_cake_ingredients":
                    break;

                default:
                    throw PDebug.Ex("LayoutContainerModel", "Unknown key");
            }

            return node;
        }

        /// <summary>
        /// Several keys share one class. The three spike-train displays differ only in the title
        /// and axis label strings passed in, and five save keys all use SaveDataGui.
        /// </summary>
        private static BaseNodeGui CreateSpikeNodeGui(string key, BaseNodeLogic nodeLogic)
        {
            BaseNodeGui node = null;

            // Every failure inside is rethrown as a plain Exception whose message holds the key,
            // the original message and the stack trace. This includes an unknown key and any
            // exception from a panel constructor. The original exception type is not kept.
            try
            {
            switch (key)
            {
                case "acquire_med64_data_w_stim":
                    node = new AcquireMed64Data.AcquireMed64DataGui(nodeLogic);
                    break;
                case "acquire_med64r2_data_w_stim":
                    node = new AcquireMed64R2Data.AcquireMed64R2DataGui(nodeLogic);
                    break;
                case "acquire_med64r2_w_pacing":
                    node = new AcquireMed64R2PacingData.AcquireMed64R2PacingGui(nodeLogic);
                    break;
                case "acquire_med64r3_data_w_stim":
                    node = new AcquireMed64R3Data.AcquireMed64R3DataGui(nodeLogic);
                    break;
                case "acquire_med64_data":
                    node = new NoStimAcquireMed64Data.NoStimAcquireMed64DataGui(nodeLogic);
                    break;
                case "acquire_med64r2_data":
                    node = new NoStimAcquireMed64R2Data.NoStimAcquireMed64R2DataGui(nodeLogic);
                    break;
                case "compute_ep_averages":
                    node = new ComputeEPAveragesGui(nodeLogic);
                    break;
                case "compute_spike_freqs":
                    node = new ComputeSpikeFreqGui(nodeLogic);
                    break;
                case "compute_interspike":
                    node = new ComputeInterspikeGui(nodeLogic);
                    break;
                case "compute_bpm":
                    node = new ComputeBPMGui(nodeLogic);
                    break;
                case "compute_fpd_measures":
                    node = new ComputeFPDMeasuresGui(nodeLogic);
                    break;
                case "export_raw_data":
                    node = new SaveRawDataGui(nodeLogic);
                    break;
                case "extract_ep_measures":
                    node = new ExtractEPMeasuresGui(nodeLogic);
                    break;
                case "extract_long_spikes":
                    node = new ExtractLongSpikesGui(nodeLogic);
                    break;
                case "extract_long_spikes_single_channel":
                    node = new ExtractLongSpikesSingleChannelGui(nodeLogic);
                    break;
                case "extract_spikes":
                    node = new ExtractSpikesGui(nodeLogic);
                    break;
                case "extract_spike_measures":
                    node = new ExtractSpikeMeasuresGui(nodeLogic);
                    break;
                case "filter_raw_data":
                    node = new FilterRawDataGui(nodeLogic);
                    break;
                case "filter_spike_data":
                    node = new FilterSpikeDataGui(nodeLogic);
                    break;
                case "display_extracted_spikes":
                    node = new DisplayExtractedSpikesGui(nodeLogic);
                    break;
                case "display_spike_measures":
                    node = new DisplaySpikeMeasuresGui(nodeLogic);
                    break;
                case "display_extracted_spikes_traces":
                    node = new DisplayExtractedSpikesTracesGui(nodeLogic);
                    break;
                case "display_fpm":
                    node = new DisplayFieldPotentialMapping.DisplayFPMGui(nodeLogic);
                    break;
                case "display_spike_frequencies":
                    node = new DisplaySpikeTrainMeasuresGui(nodeLogic, "Spike Frequency", "seconds", "Spikes Per Second");
                    break;
                case "display_interspike_intervals":
                    node = new DisplaySpikeTrainMeasuresGui(nodeLogic, "Interspike Interval", "minutes", "milliseconds");
                    break;
                case "display_bpm":
                    node = new DisplaySpikeTrainMeasuresGui(nodeLogic, "Beat Frequency", "minutes", "Beats Per Minute");
                    break;
                case "display_micrograph":
                    node = new DisplayMicrographGui(nodeLogic);
                    break;
                case "display_results_table":
                    node = new DisplayResultsTableGui(nodeLogic);
                    break;
                case "display_single_channel":
                    node = new DisplayRawDataGui(nodeLogic);
                    break;
                case "cluster_spikes":
                    node = new ClusterSpikesOnlineGui(nodeLogic);
                    break;
                case "display_remaining_time":
                    node = new DisplayRemainingTimeGui(nodeLogic);
                    break;
                case "display_all_channels":
                    node = new GridDisplayGui(nodeLogic);
                    break;
                case "display_4x4_channels":
                    node = new GridDisplay4x4.GridDisplay4x4Gui(nodeLogic);
                    break;
                case "display_2x4_channels":
                    node = new GridDisplay2x4.GridDisplay2x4Gui(nodeLogic);
                    break;
                case "display_2x8_channels":
                    node = new GridDisplay2x8.GridDisplay2x8Gui(nodeLogic);
                    break;
                case "replay_data":
                    node = new ReplayRawDataGui(nodeLogic);
                    break;
                case "save_ep_ave_data":
                case "save_ep_data":
                case "save_freq_data":
                case "save_interspike_data":
                case "save_bpm_data":
                    node = new SaveDataGui(nodeLogic);
                    break;
                case "save_spike_data":
                    node = new SaveSpikeDataGui(nodeLogic);
                    break;
                case "save_fpd_data":
                    node = new SaveFPDDataGui(nodeLogic);
                    break;
                case "extract_spikes_advanced":
                    node = new ExtractSpikesAdvancedGui(nodeLogic);
                    break;
                case "display_spike_waveform":
                    node = new DisplayExtractedSpikesWaveformsGui(nodeLogic);
                    break;
                default:
                    throw PDebug.Ex("BaseNodeGui", "Unknown key");
            }
            }
            catch (Exception exc)
            {
                throw new Exception("Failure to create node: " + key + "\nMessage: " + exc.Message + "\nStackTrace: " + exc.StackTrace);
            }

            return node;
        }
        #endregion

        #region Resize and Moving

        private void InitializeHandlers()
        {
            SetResizeHandling();
        }

        /// <summary>
        /// Delegate removal matches on target and method, so the newly created delegates remove the
        /// ones added earlier. Only the node's own mouse events are affected; the title-label drag
        /// handlers stay attached either way.
        /// </summary>
        private void SetResizeHandling()
        {
            if (isResizeable)
            {
                if (!resizeHandlingIsDefined)
                {
                    this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseMove);
                    this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseDown);
                    this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseUp);
                    this.MouseLeave += new System.EventHandler(this.BaseNodeGui_MouseLeave);
                    resizeHandlingIsDefined = true;
                }
            }
            else
            {
                if (resizeHandlingIsDefined)
                {
                    this.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseMove);
                    this.MouseDown -= new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseDown);
                    this.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.BaseNodeGui_MouseUp);
                    this.MouseLeave -= new System.EventHandler(this.BaseNodeGui_MouseLeave);
                    resizeHandlingIsDefined = false;
                }
            }
        }

        /// <summary>
        /// Changing the cursor when the mouse leaves the edge of the box.
        /// </summary>
        private void BaseNodeGui_MouseLeave(object sender, EventArgs e)
        {
            // Restores the cursor that the corner check may have set to SizeNWSE.
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Changing the cursor when the mouse hovers over certain areas of the box.
        /// </summary>
        private void BaseNodeGui_MouseMove(object sender, MouseEventArgs mea)
        {
            // During a press, moves without the left button held are ignored.
            if (isMouseDown && mea.Button != MouseButtons.Left)
                return;

            // Before a press this move only sets the cursor for the south-east corner zone; after
            // a press it resizes the outline.
            if (isMouseDown == false)
            {
                isMouseInResizeArea = IsNearSECorner(mea.X, mea.Y);

                if (isMouseInResizeArea)
                {
                    Cursor = Cursors.SizeNWSE;
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            }
            else
            {
                Control ctl = sender as Control;
                if (ctl != null & ctl == this)
                {
                    // The offset is measured from the previous move, not from the press, because
                    // startX and startY are reset below. Example: an outline of 513 by 425 moved
                    // from (505, 420) to (520, 430) gains 15 by 10, giving 528 by 435. Each side
                    // is then raised to minimumSize if it is smaller.
                    int xVariance = mea.X - startX;
                    int yVariance = mea.Y - startY;

                    Size newSize = new Size(outlineRectangle.Width + xVariance, outlineRectangle.Height + yVariance);

                    newSize.Width = Math.Max(minimumSize.Width, newSize.Width);
                    newSize.Height = Math.Max(minimumSize.Height, newSize.Height);

                    // Erase the old frame before changing its size, then draw the new one; the
                    // other order would leave an old frame on screen.
                    ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
                    outlineRectangle.Size = newSize;
                    ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);

                    startX = mea.X;
                    startY = mea.Y;
                }
            }
        }

        /// <summary>
        /// Starts the outline of the resize area
        /// </summary>
        private void BaseNodeGui_MouseDown(object source, MouseEventArgs mea)
        {
            // Any left press on the node's uncovered area starts a resize, with the outline
            // starting as the node's screen rectangle.
            if (mea.Button != MouseButtons.Left)
                return;

            isMouseDown = true;
            startX = mea.X;
            startY = mea.Y;
            Control ctl = source as Control;

            if (ctl != null & ctl == this)
            {
                Point location = new Point(0, 0);
                // PointToScreen of (0, 0) gives the node's client origin on screen, matching the
                // screen coordinates that DrawReversibleFrame expects.
                outlineRectangle = new Rectangle(ctl.PointToScreen(location), ctl.Size);
                ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
            }
        }

        /// <summary>
        /// Terminates the outline of the resize area and resizes the object.
        /// </summary>
        private void BaseNodeGui_MouseUp(object source, MouseEventArgs mea)
        {
            if (mea.Button != MouseButtons.Left)
                return;

            // Erases the last frame, then applies its size. Parent is dereferenced, so the node
            // must be inside a container. Example: Left 100 in a parent 600 wide with a new width
            // of 533 gives a right edge of 633, so the width is cut to 500.
            ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
            isMouseDown = false;
            this.Size = outlineRectangle.Size;
            if (this.Width + this.Left > this.Parent.Width)
                this.Width = this.Parent.Width - this.Left;
            if (this.Height + this.Top > this.Parent.Height)
                this.Height = this.Parent.Height - this.Top;

            this.BringToFront();
        }

        /// <summary>
        /// Unlike the resize path, startX and startY are kept for the whole drag, so MouseUp moves
        /// the node by the total distance. currentPoint tracks the outline step by step in screen
        /// coordinates.
        /// </summary>
        private void TitleLabel_MouseDown(object source, MouseEventArgs mea)
        {
            if (mea.Button != MouseButtons.Left)
                return;

            isMouseDown = true;
            startX = mea.X;
            startY = mea.Y;
            Control ctl = source as Control;

            // The label sits at (0, 0) and its Parent is the node. PointToScreen of its Location
            // is therefore the node's client origin, and the outline covers the whole node.
            if (ctl != null & ctl == titleLabel)
            {
                // Current mouse point
                currentPoint = ctl.PointToScreen(new Point(mea.X, mea.Y));

                // Initialize outline
                outlineRectangle = new Rectangle(ctl.PointToScreen(ctl.Location), ctl.Parent.Size);
                ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
            }
        }

        private void TitleLabel_MouseUp(object source, MouseEventArgs mea)
        {
            if (mea.Button != MouseButtons.Left)
                return;

            // Erases the outline first. The node is shrunk to fit the parent before moving, so the
            // later clamp to parentWidth - Width cannot go negative because the node is too wide.
            ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);
            if (this.Width > this.Parent.Width)
                this.Width = this.Parent.Width;
            if (this.Height > this.Parent.Height)
                this.Height = this.Parent.Height;

            isMouseDown = false;
            // mea is relative to the label, which has not moved during the drag, so this is the
            // total travel. Example: a press at (40, 8) and a release at (140, 58) move the node
            // 100 right and 50 down.
            int tempLeft = this.Left + mea.X - startX;
            int tempTop = this.Top + mea.Y - startY;


            this.Left = tempLeft < 0 ? 0 : tempLeft;
            this.Top = tempTop < 0 ? 0 : tempTop;

            int parentWidth = this.Parent.Width;
            int parentHeight = this.Parent.Height;
            // Pulls the node back inside the parent's right and bottom edges, then clamps both
            // coordinates to zero. Example: in a parent 800 wide, Width 300 and a proposed Left of
            // 600 give Right 900, so Left becomes 500.
            if (this.Right > parentWidth)
                this.Left = parentWidth - this.Width;
            if (this.Bottom > parentHeight)
                this.Top = parentHeight - this.Height;
            if (this.Left < 0)
                this.Left = 0;
            if (this.Top < 0)
                this.Top = 0;

            BringToFront();
        }

        private void TitleLabel_MouseMove(object source, MouseEventArgs mea)
        {
            if (mea.Button != MouseButtons.Left)
                return;

            Control ctl = source as Control;
            // Offsets the outline by the screen distance since the last move, drawing it before
            // and after the change to erase and redraw it.
            if (ctl != null & ctl == titleLabel)
                if (isMouseDown)
                {
                    // Erase old outline
                    ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);

                    // Move outline
                    Point newPoint = ctl.PointToScreen(new Point(mea.X, mea.Y));
                    int deltaX = newPoint.X - currentPoint.X;
                    int deltaY = newPoint.Y - currentPoint.Y;
                    outlineRectangle.Offset(deltaX, deltaY);


                    // Draw new outline
                    ControlPaint.DrawReversibleFrame(outlineRectangle, this.BackColor, FrameStyle.Thick);

                    //Update position
                    currentPoint = newPoint;
                }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Clicks on the node or on its content panel raise it above sibling nodes;
        /// InitializeComponent wires the content panel's events to this handler.
        /// </summary>
        private void BaseNodeGui_MouseClick(object sender, MouseEventArgs mea)
        {
            if (mea.Button != MouseButtons.Left)
                return;

            this.BringToFront();
        }

        private void BaseNodeGui_MouseDoubleClick(object sender, MouseEventArgs mea)
        {
            if (mea.Button != MouseButtons.Left)
                return;

            this.BringToFront();
        }

        /// <summary>
        /// Returns true if within the diameter for either side.
        /// </summary>
        /// <param name="x">x position to use.</param>
        private bool IsNearVerticalEdge(int x)
        {
            return (IsNearLeftEdge(x) || IsNearRightEdge(x));
        }

        /// <summary>
        /// Returns true if within the diameter for either side.
        /// </summary>
        /// <param name="y">y position to use.</param>
        private bool IsNearHorizontalEdge(int y)
        {
            return (IsNearTopEdge(y) || IsNearBottomEdge(y));
        }

        /// <summary>
        /// Returns true if near any corner.
        /// </summary>
        /// <param name="x">x position to use.</param>
        /// <param name="y">y position to use.</param>
        private bool IsNearCorner(int x, int y)
        {
            return (IsNearNWCorner(x, y) || IsNearNECorner(x, y) || IsNearSWCorner(x, y) || IsNearSECorner(x, y));
        }

        /// <summary>
        /// Returns true if on top edge.
        /// </summary>
        /// <param name="y">y position to use.</param>
        private bool IsNearTopEdge(int y)
        {
            return (y <= delta);
        }

        /// <summary>
        /// Returns true if near parameterized distance from top edge.
        /// </summary>
        /// <param name="y">y position to use.</param>
        private bool IsNearTopEdge(int y, int distance)
        {
            return (y <= distance);
        }

        /// <summary>
        /// Returns true if on bottom edge.
        /// </summary>
        /// <param name="y">y position to use.</param>
        private bool IsNearBottomEdge(int y)
        {
            return (Math.Abs(y - Height) <= delta);
        }

        /// <summary>
        /// Returns true if near parameterized distance from bottom edge.
        /// </summary>
        /// <param name="y">y position to use.</param>
        private bool IsNearBottomEdge(int y, int distance)
        {
            // Measures distance to Height in either direction, so points slightly past the bottom
            // also count.
            return (Math.Abs(y - Height) <= distance);
        }

        /// <summary>
        /// Returns true if on left edge
        /// </summary>
        /// <param name="x">x position to use.</param>
        private bool IsNearLeftEdge(int x)
        {
            return (x <= delta);
        }

        /// <summary>
        /// Returns true if near parameterized distance from left edge.
        /// </summary>
        /// <param name="x">x position to use.</param>
        private bool IsNearLeftEdge(int x, int distance)
        {
            return (x <= distance);
        }

        /// <summary>
        /// if on right edge...
        /// </summary>
        /// <param name="x">x position to use</param>
        private bool IsNearRightEdge(int x)
        {
            return (Math.Abs(x - Width) <= 0);
        }

        /// <summary>
        /// Returns true if near parameterized distance from right edge.
        /// </summary>
        /// <param name="x">x position to use.</param>
        private bool IsNearRightEdge(int x, int distance)
        {
            // Measures distance to Width in either direction, like the bottom-edge test.
            return (Math.Abs(x - Width) <= distance);
        }

        /// <summary>
        /// Returns true if near north west corner.
        /// </summary>
        /// <param name="x">x position to use.</param>
        /// <param name="y">y position to use.</param>
        private bool IsNearNWCorner(int x, int y)
        {
            return (IsNearLeftEdge(x, cornerLength) && IsNearTopEdge(y, cornerLength));
        }

        /// <summary>
        /// Returns true if near north east corner.
        /// </summary>
        /// <param name="x">x position to use.</param>
        /// <param name="y">y position to use.</param>
        private bool IsNearNECorner(int x, int y)
        {
            return (IsNearRightEdge(x, cornerLength) && IsNearTopEdge(y, cornerLength));
        }

        /// <summary>
        /// Returns true if near south west corner.
        /// </summary>
        /// <param name="x">x position to use.</param>
        /// <param name="y">y position to use.</param>
        private bool IsNearSWCorner(int x, int y)
        {
            return (IsNearLeftEdge(x, cornerLength) && IsNearBottomEdge(y, cornerLength));
        }

        /// <summary>
        /// Returns true if near south east corner.
        /// </summary>
        /// <param name="x">x position to use.</param>
        /// <param name="y">y position to use.</param>
        private bool IsNearSECorner(int x, int y)
        {
            // Used by the move handler to choose the resize cursor. Both tests use cornerLength,
            // which gives a square zone around the bottom-right corner.
            return (IsNearRightEdge(x, cornerLength) && IsNearBottomEdge(y, cornerLength));
        }
        #endregion

        #region Context Menu

        /// <summary>
        /// The item labelled Maximize fills the parent from its top-left corner; Parent must be
        /// set.
        /// </summary>
        private void supToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Top = 0;
            Left = 0;
            Width = Parent.Width;
            Height = Parent.Height;
            this.BringToFront();
        }

        /// <summary>
        /// The item labelled Minimize shrinks the node to MinimumSize and keeps its position.
        /// </summary>
        private void thereToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Width = this.MinimumSize.Width;
            this.Height = this.MinimumSize.Height;
            this.BringToFront();
        }

        /// <summary>
        /// A left click on the title asks the owner to select this node through NewCommand. The
        /// press and release around the click also run the title drag handlers.
        /// </summary>
        private void TitleLabel_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                FireSelectCommand();
        }

        /// <summary>
        /// Only raises the command; removing the node is left to the subscriber. DisableControls
        /// disables this item.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FireDeleteCommand();
        }
        private void customNameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FireCustomNameCommand();
        }

        private void AdvancedSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenAdvancedSettingsDialog();
        }

        /// <summary>
        /// Default for panels without advanced settings; derived panels override it.
        /// </summary>
        protected virtual void OpenAdvancedSettingsDialog_OnGuiThread()
        {
            InformationMessageBox("No advanced settings available for this module.");
        }

        /// <summary>
        /// Can be called from code as well as from the menu, and runs the override on the GUI
        /// thread.
        /// </summary>
        public void OpenAdvancedSettingsDialog()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(OpenAdvancedSettingsDialog_OnGuiThread));
            else
                OpenAdvancedSettingsDialog_OnGuiThread();
        }
        /// <summary>
        /// Message shown when a panel does not override the auto-pause dialog.
        /// </summary>
        protected virtual void OpenAutoPauseDialog_OnGuiThread() {
            InformationMessageBox("No auto-pause available for this module.");
        }

        public void OpenAutoPauseDialog()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(OpenAutoPauseDialog_OnGuiThread));
            else
                OpenAutoPauseDialog_OnGuiThread();
        }
        #endregion

        
    }
}
