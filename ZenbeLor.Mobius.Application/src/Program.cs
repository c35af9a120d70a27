/*
 * Runs the engine's main form. It wires menu, toolbar and tab events to one shared MainLogic, and
 * keeps the toolbar, menus, status bar and title in step with the engine's execution state. User
 * actions first disable the run buttons and then send a Request* call. The engine answers through
 * MainLogic_* events, whose handlers move onto the UI thread before touching controls. Layout
 * edits from the tab container are written into each node's layout info and set protocolIsDirty,
 * which UpdateSaveMenuItems turns into Save menu state. The class also serves IMobiusService over
 * net.tcp, reaching the live window and engine through static fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using ZenbeLor.Mobius.Nodes;
using ZenbeLor.Mobius.Logic;
using System.Threading;
using System.ServiceModel;
using ZenbeLor.Tools.Diagnostics;
using System.ServiceModel.Description;
using System.Diagnostics;

namespace ZenbeLor.Mobius.Application
{
    /// <summary>
    /// Because the form itself is the IMobiusService implementation, the WCF host in OpenHost
    /// builds its own MainWindow objects through the parameterless constructor. Those objects have
    /// no controls or handlers, so the service members must go through the static mainWin and
    /// mainLogic rather than their own instance state.
    /// </summary>
    public class MainWindow : Form, Services.IMobiusService
    {
        /// <summary>
        /// Leads the title bar text and forms the first part of the version string written into
        /// saved workflow settings.
        /// </summary>
        public const string ProductNameString = "Mobius";

        /// <summary>
        /// This needs to be a singleton, because it is accesses by the nodes themselves (but it is passed
        /// to them on construction by the factory)
        /// </summary>
        static MainLogic mainLogic = null;
        /// <summary>
        /// Set to the window built by the two-argument constructor, so service-side instances can
        /// reach its controls and handlers.
        /// </summary>
        static MainWindow mainWin = null;
        /// <summary>
        /// Zero-based head number, where -1 means none; it is shown one-based, so 0 appears as
        /// "HEAD #1" in the title bar and the status label.
        /// </summary>
        static int headNum = -1;
        /// <summary>
        /// Stays -1 until OpenHost opens the service; it then holds the port that succeeded, which
        /// GetPortNumber reports to remote callers.
        /// </summary>
        static int portNum = -1;
        #region ivars

        IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonStop;
        private ToolStripButton toolStripButtonStart;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Null whenever the workflow has no file of its own: a new blank workflow, one opened from
        /// a template, or after Close. Save falls back to Save As on null, the title omits the file
        /// name, and cloning refuses to run.
        /// </summary>
        string currentProtocolFilename;
        /// <summary>
        /// At most one editor exists at a time. This is null while no editor is open, so every
        /// handler that forwards to the editor checks for null first.
        /// </summary>
        ProtocolEditorMainForm protocolEditorForm;
        /// <summary>
        /// Set by any layout, tab, phase or settings change and cleared only after a load or save.
        /// UpdateSaveMenuItems and the unsaved-changes prompt read it.
        /// </summary>
        bool protocolIsDirty;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem executionToolStripMenuItem;
        private ToolStripMenuItem libraryToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem userGuideToolStripMenuItem;
        private ToolStripButton toolStripButtonPause;
        private ToolStripButton toolStripButtonStepFwd;
        private ToolStripButton toolStripButtonStepBack;
        private TabControl tabControl1;
        private ToolStripMenuItem layoutToolStripMenuItem;
        private ToolStripMenuItem addTabToolStripMenuItem;
        private ToolStripMenuItem deleteTabToolStripMenuItem;
        private ToolStripMenuItem renameTabToolStripMenuItem;
        private ToolStripMenuItem deleteAllToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        /// <summary>
        /// Static like mainLogic, and created only in the two-argument constructor after
        /// InitializeComponent. It is the UI container that MainLogic places node displays into.
        /// </summary>
        private static TabbedLayoutContainer tabbedLayoutContainer;
        /// <summary>
        /// Never shown. Its Checked value is the record flag: ExecuteStartButton passes it to
        /// RequestStart, MainLogicPaused reads it, and its CheckedChanged handler copies it into
        /// the protocol's OutputEnabled setting.
        /// </summary>
        private CheckBox enableOutputCheckBox;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem blankToolStripMenuItem;
        private ToolStripMenuItem fromTemplatesToolStripMenuItem;
        private ToolStripMenuItem activationToolStripMenuItem;
        private ToolStripButton toolStripButtonStartWithOutput;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel OutputStatusLabel;
        private ToolStripLabel OutputStripLabel;
        private ToolStripDropDownButton PhaseTerminatorsToolStripDropDownButton;
        private ToolStripMenuItem deleteLastTerminatorToolStripMenuItem;
        private ToolStripMenuItem deleteAllTerminatorsToolStripMenuItem;
        private ToolStripMenuItem addPhaseTerminatorToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripDropDownButton WorkingDirectoryToolStripDropDownButton;
        private ToolStripMenuItem openToolStripMenuItem1;
        private ToolStripMenuItem cloneAllWorkflowsToolStripMenuItem;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripMenuItem changeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem chartColorToolStripMenuItem;
        private ToolStripButton GoOfflineToolStripButton;
        private ToolStripMenuItem playToolStripMenuItem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem recordToolStripMenuItem;
        private ToolStripMenuItem pauseToolStripMenuItem;
        private ToolStripMenuItem stepBackToolStripMenuItem;
        private ToolStripMenuItem stepForwardToolStripMenuItem;
        private ToolStripStatusLabel toolStripStatusLabel4;
        /// <summary>
        /// Hosted in the toolbar but kept hidden; its value mirrors the protocol's OutputVersion
        /// setting, with a floor of 1.
        /// </summary>
        NumericUpDown versionSpinner;
        Uri baseTcpUrl = null;
        /// <summary>
        /// Stays null until OpenHost succeeds; form closing closes it only when it is non-null.
        /// </summary>
        ServiceHost host = null;
        #endregion

        /// <summary>
        /// Releases designer components before the base form disposes its controls.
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
        /// Builds the designer-made menus, toolbar and status strip. Close, Save, Save As, Edit and
        /// Load start disabled, and the Execution and Library menus start hidden. Opening or
        /// creating a workflow enables them later. Toolbar buttons and menu items are wired to the
        /// click handlers further down; the status strip's third label springs to fill the spare
        /// width.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.blankToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromTemplatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.layoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.chartColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.executionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.playToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stepBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stepForwardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.libraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userGuideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStart = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStartWithOutput = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPause = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStepBack = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStepFwd = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.OutputStatusLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.WorkingDirectoryToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.openToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.changeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cloneAllWorkflowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.PhaseTerminatorsToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.addPhaseTerminatorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteLastTerminatorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteAllTerminatorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.OutputStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.GoOfflineToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();

            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.fileToolStripMenuItem,
                this.layoutToolStripMenuItem,
                this.executionToolStripMenuItem,
                this.libraryToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.menuStrip1.Size = new System.Drawing.Size(1257, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.MouseEnter += new System.EventHandler(this.menuStrip1_MouseEnter);

            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.newToolStripMenuItem,
                this.openToolStripMenuItem,
                this.closeToolStripMenuItem,
                this.saveToolStripMenuItem,
                this.saveAsToolStripMenuItem,
                this.toolStripSeparator2,
                this.editToolStripMenuItem,
                this.toolStripSeparator1,
                this.settingsToolStripMenuItem,
                this.toolStripSeparator3,
                this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(70, 20);
            this.fileToolStripMenuItem.Text = "Workflow";

            this.newToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.blankToolStripMenuItem,
                this.fromTemplatesToolStripMenuItem});
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N;
            this.newToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.newToolStripMenuItem.Text = "New";

            this.blankToolStripMenuItem.Name = "blankToolStripMenuItem";
            this.blankToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.blankToolStripMenuItem.Text = "Blank";
            this.blankToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);

            this.fromTemplatesToolStripMenuItem.Name = "fromTemplatesToolStripMenuItem";
            this.fromTemplatesToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.fromTemplatesToolStripMenuItem.Text = "From Template ...";
            this.fromTemplatesToolStripMenuItem.Click += new System.EventHandler(this.fromTemplatesToolStripMenuItem_Click);

            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
            this.openToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.openToolStripMenuItem.Text = "Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);

            this.closeToolStripMenuItem.Enabled = false;
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);

            this.saveToolStripMenuItem.Enabled = false;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);

            this.saveAsToolStripMenuItem.Enabled = false;
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A;
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.saveAsToolStripMenuItem.Text = "Save As...";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);

            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(162, 6);

            this.editToolStripMenuItem.Enabled = false;
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F12;
            this.editToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.editToolStripMenuItem.Text = "Edit";
            this.editToolStripMenuItem.Click += new System.EventHandler(this.OpenTheZenbeLorMobiusApplicationEditorToolStripMenuItem_Click);

            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(162, 6);
            this.toolStripSeparator1.Visible = false;

            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.settingsToolStripMenuItem.Text = "Settings...";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);

            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(162, 6);

            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X;
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);

            this.layoutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.addTabToolStripMenuItem,
                this.deleteTabToolStripMenuItem,
                this.renameTabToolStripMenuItem,
                this.deleteAllToolStripMenuItem,
                this.toolStripSeparator8,
                this.chartColorToolStripMenuItem});
            this.layoutToolStripMenuItem.Name = "layoutToolStripMenuItem";
            this.layoutToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            this.layoutToolStripMenuItem.Text = "Layout";

            this.addTabToolStripMenuItem.Name = "addTabToolStripMenuItem";
            this.addTabToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.addTabToolStripMenuItem.Text = "Add Tab";
            this.addTabToolStripMenuItem.Click += new System.EventHandler(this.addTabToolStripMenuItem_Click);

            this.deleteTabToolStripMenuItem.Name = "deleteTabToolStripMenuItem";
            this.deleteTabToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.deleteTabToolStripMenuItem.Text = "Delete Tab";
            this.deleteTabToolStripMenuItem.Click += new System.EventHandler(this.deleteTabToolStripMenuItem_Click);

            this.renameTabToolStripMenuItem.Name = "renameTabToolStripMenuItem";
            this.renameTabToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.renameTabToolStripMenuItem.Text = "Rename Tab";
            this.renameTabToolStripMenuItem.Click += new System.EventHandler(this.renameTabToolStripMenuItem_Click);

            this.deleteAllToolStripMenuItem.Name = "deleteAllToolStripMenuItem";
            this.deleteAllToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.deleteAllToolStripMenuItem.Text = "Delete All Tabs";
            this.deleteAllToolStripMenuItem.Visible = false;
            this.deleteAllToolStripMenuItem.Click += new System.EventHandler(this.deleteAllToolStripMenuItem_Click);

            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(216, 6);

            this.chartColorToolStripMenuItem.Name = "chartColorToolStripMenuItem";
            this.chartColorToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.chartColorToolStripMenuItem.Text = "Charts Background Color ...";
            this.chartColorToolStripMenuItem.Click += new System.EventHandler(this.chartColorToolStripMenuItem_Click);

            this.executionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.stopToolStripMenuItem,
                this.playToolStripMenuItem,
                this.recordToolStripMenuItem,
                this.pauseToolStripMenuItem,
                this.stepBackToolStripMenuItem,
                this.stepForwardToolStripMenuItem});
            this.executionToolStripMenuItem.Name = "executionToolStripMenuItem";
            this.executionToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.executionToolStripMenuItem.Size = new System.Drawing.Size(70, 20);
            this.executionToolStripMenuItem.Text = "Execution";
            this.executionToolStripMenuItem.Visible = false;

            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.stopToolStripMenuItem.Text = "Stop";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click_1);

            this.playToolStripMenuItem.Name = "playToolStripMenuItem";
            this.playToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.playToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.playToolStripMenuItem.Text = "Play";
            this.playToolStripMenuItem.Click += new System.EventHandler(this.playToolStripMenuItem_Click);

            this.recordToolStripMenuItem.Name = "recordToolStripMenuItem";
            this.recordToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.recordToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.recordToolStripMenuItem.Text = "Record";
            this.recordToolStripMenuItem.Click += new System.EventHandler(this.recordToolStripMenuItem_Click);

            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.pauseToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.pauseToolStripMenuItem.Text = "Pause";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);

            this.stepBackToolStripMenuItem.Name = "stepBackToolStripMenuItem";
            this.stepBackToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.stepBackToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.stepBackToolStripMenuItem.Text = "Step Back";
            this.stepBackToolStripMenuItem.Click += new System.EventHandler(this.stepBackToolStripMenuItem_Click);

            this.stepForwardToolStripMenuItem.Name = "stepForwardToolStripMenuItem";
            this.stepForwardToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.stepForwardToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.stepForwardToolStripMenuItem.Text = "Step Forward";
            this.stepForwardToolStripMenuItem.Click += new System.EventHandler(this.stepForwardToolStripMenuItem_Click);

            this.libraryToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.loadToolStripMenuItem});
            this.libraryToolStripMenuItem.Name = "libraryToolStripMenuItem";
            this.libraryToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L;
            this.libraryToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            this.libraryToolStripMenuItem.Text = "Library";
            this.libraryToolStripMenuItem.Visible = false;

            this.loadToolStripMenuItem.Enabled = false;
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L;
            this.loadToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.loadToolStripMenuItem.Text = "Load";

            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.userGuideToolStripMenuItem,
                this.activationToolStripMenuItem,
                this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";

            this.userGuideToolStripMenuItem.Name = "userGuideToolStripMenuItem";
            this.userGuideToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.userGuideToolStripMenuItem.Text = "User Guide...";
            this.userGuideToolStripMenuItem.Click += new System.EventHandler(this.userGuideToolStripMenuItem_Click);

            this.activationToolStripMenuItem.Name = "activationToolStripMenuItem";
            this.activationToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.activationToolStripMenuItem.Text = "Activation...";
            this.activationToolStripMenuItem.Click += new System.EventHandler(this.activationToolStripMenuItem_Click);

            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.aboutToolStripMenuItem.Text = "About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);

            this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.toolStripButtonStop,
                this.toolStripButtonStart,
                this.toolStripButtonStartWithOutput,
                this.toolStripButtonPause,
                this.toolStripButtonStepBack,
                this.toolStripButtonStepFwd,
                this.toolStripSeparator4,
                this.OutputStatusLabel,
                this.toolStripSeparator6,
                this.WorkingDirectoryToolStripDropDownButton,
                this.toolStripSeparator7,
                this.PhaseTerminatorsToolStripDropDownButton,
                this.toolStripSeparator5,
                this.OutputStripLabel,
                this.GoOfflineToolStripButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip1.Size = new System.Drawing.Size(1257, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.MouseEnter += new System.EventHandler(this.toolStrip1_MouseEnter);

            this.toolStripButtonStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStop.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStop.Image")));
            this.toolStripButtonStop.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStop.Name = "toolStripButtonStop";
            this.toolStripButtonStop.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStop.Text = "Stop and Reset";
            this.toolStripButtonStop.ToolTipText = "Stop and Reset";
            this.toolStripButtonStop.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);

            this.toolStripButtonStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStart.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStart.Image")));
            this.toolStripButtonStart.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStart.Name = "toolStripButtonStart";
            this.toolStripButtonStart.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStart.Text = "Play";
            this.toolStripButtonStart.Click += new System.EventHandler(this.runToolStripMenuItem_Click);

            this.toolStripButtonStartWithOutput.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStartWithOutput.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStartWithOutput.Image")));
            this.toolStripButtonStartWithOutput.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStartWithOutput.Name = "toolStripButtonStartWithOutput";
            this.toolStripButtonStartWithOutput.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStartWithOutput.Text = "Play and Record";
            this.toolStripButtonStartWithOutput.Click += new System.EventHandler(this.toolStripButtonStartWithOutput_Click);

            this.toolStripButtonPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPause.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPause.Image")));
            this.toolStripButtonPause.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonPause.Name = "toolStripButtonPause";
            this.toolStripButtonPause.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPause.Text = "Pause";
            this.toolStripButtonPause.Click += new System.EventHandler(this.toolStripButtonPause_Click);

            this.toolStripButtonStepBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStepBack.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStepBack.Image")));
            this.toolStripButtonStepBack.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStepBack.Name = "toolStripButtonStepBack";
            this.toolStripButtonStepBack.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStepBack.Text = "Step Back";
            this.toolStripButtonStepBack.Click += new System.EventHandler(this.toolStripButtonStepBack_Click);

            this.toolStripButtonStepFwd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStepFwd.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStepFwd.Image")));
            this.toolStripButtonStepFwd.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStepFwd.Name = "toolStripButtonStepFwd";
            this.toolStripButtonStepFwd.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStepFwd.Text = "Step Forward";
            this.toolStripButtonStepFwd.Click += new System.EventHandler(this.toolStripButtonStepFwd_Click);

            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);

            this.OutputStatusLabel.Name = "OutputStatusLabel";
            this.OutputStatusLabel.Size = new System.Drawing.Size(0, 22);

            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);

            this.WorkingDirectoryToolStripDropDownButton.BackColor = System.Drawing.SystemColors.ControlLight;
            this.WorkingDirectoryToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.WorkingDirectoryToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.openToolStripMenuItem1,
                this.changeToolStripMenuItem,
                this.cloneAllWorkflowsToolStripMenuItem});
            this.WorkingDirectoryToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("WorkingDirectoryToolStripDropDownButton.Image")));
            this.WorkingDirectoryToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.WorkingDirectoryToolStripDropDownButton.Name = "WorkingDirectoryToolStripDropDownButton";
            this.WorkingDirectoryToolStripDropDownButton.Size = new System.Drawing.Size(116, 22);
            this.WorkingDirectoryToolStripDropDownButton.Text = "Working Directory";

            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            this.openToolStripMenuItem1.Size = new System.Drawing.Size(174, 22);
            this.openToolStripMenuItem1.Text = "Show ...";
            this.openToolStripMenuItem1.Click += new System.EventHandler(this.BaseDirToolStripButton_Click);

            this.changeToolStripMenuItem.Name = "changeToolStripMenuItem";
            this.changeToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.changeToolStripMenuItem.Text = "Change ...";
            this.changeToolStripMenuItem.Click += new System.EventHandler(this.changeToolStripMenuItem_Click);

            this.cloneAllWorkflowsToolStripMenuItem.Name = "cloneAllWorkflowsToolStripMenuItem";
            this.cloneAllWorkflowsToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.cloneAllWorkflowsToolStripMenuItem.Text = "Clone workflows ...";
            this.cloneAllWorkflowsToolStripMenuItem.Click += new System.EventHandler(this.cloneAllWorkflowsToolStripMenuItem_Click);

            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 25);

            this.PhaseTerminatorsToolStripDropDownButton.BackColor = System.Drawing.SystemColors.ControlLight;
            this.PhaseTerminatorsToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.PhaseTerminatorsToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.addPhaseTerminatorToolStripMenuItem,
                this.deleteLastTerminatorToolStripMenuItem,
                this.deleteAllTerminatorsToolStripMenuItem});
            this.PhaseTerminatorsToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("PhaseTerminatorsToolStripDropDownButton.Image")));
            this.PhaseTerminatorsToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.PhaseTerminatorsToolStripDropDownButton.Name = "PhaseTerminatorsToolStripDropDownButton";
            this.PhaseTerminatorsToolStripDropDownButton.Size = new System.Drawing.Size(85, 22);
            this.PhaseTerminatorsToolStripDropDownButton.Text = "Annotations";
            this.PhaseTerminatorsToolStripDropDownButton.ToolTipText = "Annotations marking the start of each experimental phase";

            this.addPhaseTerminatorToolStripMenuItem.Name = "addPhaseTerminatorToolStripMenuItem";
            this.addPhaseTerminatorToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.addPhaseTerminatorToolStripMenuItem.Text = "Add New Phase ...";
            this.addPhaseTerminatorToolStripMenuItem.Click += new System.EventHandler(this.AnnotateStripButton_Click);

            this.deleteLastTerminatorToolStripMenuItem.Name = "deleteLastTerminatorToolStripMenuItem";
            this.deleteLastTerminatorToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.deleteLastTerminatorToolStripMenuItem.Text = "Delete Last Phase";
            this.deleteLastTerminatorToolStripMenuItem.Click += new System.EventHandler(this.deleteLastTerminatorToolStripMenuItem_Click);

            this.deleteAllTerminatorsToolStripMenuItem.Name = "deleteAllTerminatorsToolStripMenuItem";
            this.deleteAllTerminatorsToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.deleteAllTerminatorsToolStripMenuItem.Text = "Delete All Phases";
            this.deleteAllTerminatorsToolStripMenuItem.Click += new System.EventHandler(this.deleteAllTerminatorsToolStripMenuItem_Click);

            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);

            this.OutputStripLabel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.OutputStripLabel.Name = "OutputStripLabel";
            this.OutputStripLabel.Size = new System.Drawing.Size(60, 22);
            this.OutputStripLabel.Text = "Analysis #";
            this.OutputStripLabel.ToolTipText = "Version number appended to current anlaysis outupt file names";
            this.OutputStripLabel.Visible = false;

            this.GoOfflineToolStripButton.BackColor = System.Drawing.SystemColors.ControlLight;
            this.GoOfflineToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.GoOfflineToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("GoOfflineToolStripButton.Image")));
            this.GoOfflineToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.GoOfflineToolStripButton.Name = "GoOfflineToolStripButton";
            this.GoOfflineToolStripButton.Size = new System.Drawing.Size(65, 22);
            this.GoOfflineToolStripButton.Text = "Go Offline";
            this.GoOfflineToolStripButton.Visible = false;

            this.statusStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.toolStripStatusLabel1,
                this.toolStripStatusLabel2,
                this.toolStripStatusLabel3,
                this.toolStripStatusLabel4});
            this.statusStrip1.Location = new System.Drawing.Point(0, 918);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1257, 30);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";

            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 25);

            this.toolStripStatusLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(0, 25);

            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(1196, 25);
            this.toolStripStatusLabel3.Spring = true;
            this.toolStripStatusLabel3.Text = "toolStripStatusLabel3";

            this.toolStripStatusLabel4.BackColor = System.Drawing.Color.Yellow;
            this.toolStripStatusLabel4.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            this.toolStripStatusLabel4.Size = new System.Drawing.Size(46, 25);
            this.toolStripStatusLabel4.Text = "- - -";

            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 49);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1257, 869);
            this.tabControl1.TabIndex = 6;
            this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(1257, 948);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "MainWindow";
            this.Text = "Mobius Execution Engine";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        /// <summary>
        /// Standard constructor
        /// </summary>
        public MainWindow()
        {

        }

        /// <summary>
        /// Sets the static mainLogic and mainWin before anything else, so that event handlers and
        /// service instances created later find them. mainLogic.Protocol must already be non-null,
        /// because the setup calls below read its settings and flags.
        /// </summary>
        public MainWindow(MainLogic mainLogic, string headNumString)
        {
            MainWindow.mainLogic = mainLogic;
            MainWindow.mainWin = this;
            MainWindow.headNum = int.Parse(headNumString);

            InitializeComponent();

            // With false, the recording banner is blanked; the annotate call that follows leaves
            // the drop-down as the designer set it.
            this.UpdateOutputWarningLabel(false);
            UpdateAnnotateButton(false);

            // The checkbox is built in code, added to no container, and kept invisible and
            // disabled; only its Checked value and event matter.
            enableOutputCheckBox = new CheckBox();
            enableOutputCheckBox.Checked = false;
            enableOutputCheckBox.Text = "Enable output";
            enableOutputCheckBox.Visible = false;
            enableOutputCheckBox.Enabled = false;

            // The spinner's Minimum of 1 means any OutputVersion assigned to it later must be at
            // least 1, or NumericUpDown throws.
            versionSpinner = new NumericUpDown();
            versionSpinner.Minimum = new decimal(1);
            versionSpinner.ReadOnly = true;
            versionSpinner.BackColor = Color.White;
            // Inserting at Items.Count appends the hosted spinner after the last designer item on
            // the toolbar.
            ToolStripControlHost versionSpinnerHost = new ToolStripControlHost(versionSpinner);
            this.toolStrip1.Items.Insert(this.toolStrip1.Items.Count, versionSpinnerHost);
            OutputStripLabel.Visible = false;
            versionSpinner.Visible = false;
            WorkingDirectoryToolStripDropDownButton.Visible = false;
            PhaseTerminatorsToolStripDropDownButton.Visible = false;

            // Handlers are attached only after the controls are configured. Raising Minimum from 0
            // to 1 already changed the spinner's value, and with a handler attached that would
            // have written OutputVersion and marked the workflow dirty.
            this.versionSpinner.ValueChanged += new System.EventHandler(this.versionSpinner_ValueChanged);
            this.enableOutputCheckBox.CheckedChanged += new System.EventHandler(this.enableOutputCheckBox_CheckedChanged);

            // The container wraps tabControl1 and becomes MainLogic's UiContainer, so node
            // displays appear on these tabs. Its events feed the layout handlers that record
            // positions and sizes in the protocol.
            tabbedLayoutContainer = new TabbedLayoutContainer(tabControl1);
            mainLogic.UiContainer = tabbedLayoutContainer;
            mainLogic.ProtocolChanged += new EventHandler(MainLogic_ProtocolChanged);

            tabbedLayoutContainer.NodeGuiCreated += new ZenbeLor.Mobius.Application.PanelLayoutContainer.NodeGuiCreatedHandler(TabbedLayoutContainer_NodeGuiCreated);
            tabbedLayoutContainer.NodeGuiLocationChanged += new ZenbeLor.Mobius.Application.PanelLayoutContainer.NodeGuiLocationChangedHandler(TabbedLayoutContainer_NodeGuiLocationChanged);
            tabbedLayoutContainer.NodeGuiSizeChanged += new ZenbeLor.Mobius.Application.PanelLayoutContainer.NodeGuiSizeChangedHandler(TabbedLayoutContainer_NodeGuiSizeChanged);
            tabbedLayoutContainer.SettingsChanged += new EventHandler(TabbedLayoutContainer_SettingsChanged);
            tabbedLayoutContainer.NewCommand += new ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui.NodeGuiCommandHandler(TabbedLayoutContainer_NewCommand);
            // The protocol settings object serves as the lock here, as it does at the other locked
            // reads and writes of settings in this class.
            lock (mainLogic.Protocol.settings)
            {
                WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;
            }
            // Engine state events can be raised off the UI thread; each handler below forwards to
            // a helper that re-invokes itself on the UI thread.
            mainLogic.NodeLogicStopped += new MainLogic.OneStringEventHandler(MainLogic_Stopped);
            mainLogic.NodeLogicPaused += new EventHandler(MainLogic_Paused);
            mainLogic.NodeLogicStarted += new EventHandler(MainLogic_Started);
            mainLogic.NodeLogicSteppedFwd += new EventHandler(MainLogic_SteppedFwd);
            mainLogic.NodeLogicSteppedBack += new EventHandler(MainLogic_SteppedBack);

            UpdateExecButtons_protocolChanged();

            UpdateStatusBar();
            UpdateTitleBar();
            // Passing false keeps Edit disabled while the protocol is still empty.
            UpdateEditorEnabledState(false);

            // Raises the priority of the thread that builds the form, which is the UI thread.
            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;

            // Serves IMobiusService on this machine for the head given on the command line.
            OpenHost(8000, 0);

        }

        /// <summary>
        /// Tries to host the service on the given port, moving one port up after each failure. With
        /// a first call of (8000, 0), ports 8000, 8001, 8002 and 8003 are tried. The fifth call
        /// sees numFailedAttempts 4 and gives up, leaving host on the last object created and
        /// portNum at -1.
        /// </summary>
        private void OpenHost(int port, int numFailedAttempts)
        {
            if (numFailedAttempts > 3)
            {
                Console.WriteLine("Failed to host service.");
                return;
            }
            try
            {
                // The port goes into a localhost net.tcp base address with the path MainWindow;
                // the host serves the MainWindow type, so WCF creates its own instances.
                String baseTcpAddress = "net.tcp://localhost:" + port + "/MainWindow";
                baseTcpUrl = new Uri(baseTcpAddress);
                host = new ServiceHost(typeof(MainWindow), baseTcpUrl);
                ((host.Description.Behaviors[0]) as ServiceBehaviorAttribute).IncludeExceptionDetailInFaults = true;
                host.Open();
                // Shows the one-based head number, so headNum 0 reads "HEAD #1"; portNum is
                // recorded only after Open succeeds.
                toolStripStatusLabel4.Text = "HEAD #" + (headNum + 1);
                portNum = port;
                Console.WriteLine("Service is hosted at " + DateTime.Now + "\n");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                toolStripStatusLabel4.Text = "Headnum = " + headNum + " " + ex.Message;
                if (host != null)
                    host.Abort();
                // Any exception, whether from building the address, creating the host or opening
                // it, is shown in the status label and retried on the next port.
                OpenHost(port + 1, numFailedAttempts + 1);

            }
        }

        /// <summary>
        /// Copies the spinner value into the protocol's OutputVersion and then marks the workflow
        /// dirty through the shared settings-changed path. Assigning the spinner in
        /// OpenProtocolFile therefore also lands here.
        /// </summary>
        void versionSpinner_ValueChanged(object sender, EventArgs e)
        {
            PDebug.Tag(this, "The spinner value is: " + versionSpinner.Value);
            lock (mainLogic.Protocol.settings)
            {
                mainLogic.Protocol.settings.OutputVersion = (int)versionSpinner.Value;
            }
            TabbedLayoutContainer_SettingsChanged(null, null);
        }

        /// <summary>
        /// Mirrors the hidden record flag into OutputEnabled, so the recording mode is stored in
        /// the protocol and saved with it. Every assignment of Checked that changes the value runs
        /// this, including those from Play, Record and the start buttons.
        /// </summary>
        void enableOutputCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (mainLogic.Protocol.settings)
            {
                mainLogic.Protocol.settings.OutputEnabled = enableOutputCheckBox.Checked;
            }
            TabbedLayoutContainer_SettingsChanged(null, null);

            // store this info in the protocol, not in the application settings

        }

        /// <summary>
        /// Gates editing on the "editor" key from CopyProtection. Without the key, Edit and Blank
        /// are disabled and the Layout menu is hidden. With the key and allowZeroLengthProtocol
        /// false, Edit is enabled only when the protocol has nodes. A new or just-opened workflow
        /// passes true, so an empty workflow can still be edited.
        /// </summary>
        void UpdateEditorEnabledState(bool allowZeroLengthProtocol)
        {
            bool hasEditorKey = mainLogic.CopyProtection.HasValidKey("editor");
            if (hasEditorKey)
            {
                if (allowZeroLengthProtocol)
                {
                    editToolStripMenuItem.Enabled = true;
                }
                else
                {
                    editToolStripMenuItem.Enabled = (mainLogic.Protocol.Length == 0) ? false : true;
                }
                blankToolStripMenuItem.Enabled = true;
                layoutToolStripMenuItem.Visible = true;
            }
            else
            {
                editToolStripMenuItem.Enabled = false;
                blankToolStripMenuItem.Enabled = false;
                layoutToolStripMenuItem.Visible = false;
            }
        }
        /// <summary>
        /// Holds the folder last used for open or save; it starts the file dialogs and is written
        /// to the registry by WritePersistentPathToRegistry.
        /// </summary>
        string persistentOpenPath = null;
        public string PersistentOpenPath
        {
            get { return persistentOpenPath; }
            set { persistentOpenPath = value; }
        }

        /// <summary>
        /// This is an event handler, so we must be generic enough to obey both the initial invocation
        /// and invokaiton that happen when we need to Invoke() from the main GUI thread.
        /// </summary>
        /// <param name="message"></param>
        void MainLogic_Stopped(string message)
        {
            PDebug.Tag(this, "Stopped event handled");
            // The message is non-null only when the stop came from an error.
            MainLogicStopped(message);
        }

        /// <summary>
        /// This is a helper that always needs to be run from the GUI main thread (for disabling controls).
        /// </summary>
        /// <param name="message"></param>
        private void MainLogicStopped(string message)
        {
            // Invoke is synchronous, so the engine thread raising the event waits until the UI
            // thread has finished the control updates.
            if (this.InvokeRequired)
            {
                Invoke(new OneStringMethodInvoker(MainLogicStopped), new object[] { message });
                return;
            }

            // A non-null message is shown as an error box before the controls are re-enabled, so
            // the user sees why execution ended.
            if (message != null)
            {
                MessageBox.Show(this, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Node displays were disabled when execution began; they become editable again.
            tabbedLayoutContainer.EnableNodeGuis();

            UpdateEditorEnabledState(false);
            layoutToolStripMenuItem.Enabled = true;
            newToolStripMenuItem.Enabled = true;
            openToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = true;
            loadToolStripMenuItem.Enabled = true;
            settingsToolStripMenuItem.Enabled = true;
            activationToolStripMenuItem.Enabled = true;

            // Restores the idle button set and toolbar colour, and re-allows cloning.
            UpdateToolBarItems_stopped();
            UpdateStatusBar();

            // Clears the recording banner once execution has ended.
            UpdateOutputWarningLabel(false);
        }

        /// <summary>
        /// While running, the toolbar is darkened and cloneExperimentEnabled is false, so the clone
        /// command returns without doing anything.
        /// </summary>
        private void UpdateToolBarItems_started()
        {
            UpdateExecButtons_started();
            toolStrip1.BackColor = Magic.ColorControlDarker;
            cloneExperimentEnabled = false;
        }

        /// <summary>
        /// Undoes UpdateToolBarItems_started: idle buttons, normal toolbar colour and cloning
        /// allowed again.
        /// </summary>
        private void UpdateToolBarItems_stopped()
        {
            UpdateExecButtons_stopped();
            toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            cloneExperimentEnabled = true;
        }

        /// <summary>
        /// This is an event handler, so we must be generic enough to obey both the initial invocation
        /// and invokaiton that happen when we need to Invoke() from the main GUI thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainLogic_Exited(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Exited event handled");
            // Ends the message loop. It is subscribed to NodeLogicExited only when an exit is
            // requested, so a running engine can finish first; it unsubscribes at once, so an exit
            // cancelled at the unsaved-changes prompt does not end the program at the next Close.
            mainLogic.NodeLogicExited -= new EventHandler(MainLogic_Exited);
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// This is an event handler, so we must be generic enough to obey both the initial invocation
        /// and invokaiton that happen when we need to Invoke() from the main GUI thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainLogic_Paused(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Paused event handled");
            MainLogicPaused();
        }

        /// <summary>
        /// Serves pause and both step events, since after a step the engine is held the same way as
        /// after a pause.
        /// </summary>
        void MainLogicPaused()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(MainLogicPaused));
                return;
            }

            // The order matters. UpdateExecButtons_paused may enable both step buttons, and the
            // check below must run after it to switch them off again when recording.
            UpdateExecButtons_paused();
            UpdateStatusBar();
            UpdateOutputWarningLabel(true);
            // During a recording run, stepping is refused: with output enabled, only resume or
            // stop are offered.
            if (enableOutputCheckBox.Checked)
            {
                toolStripButtonStepBack.Enabled = false;
                toolStripButtonStepFwd.Enabled = false;
            }
            // A pause is the only place annotations are enabled, so phases are marked while the
            // workflow is held.
            UpdateAnnotateButton(true);
        }

        /// <summary>
        /// Only a true argument changes anything: it enables the Annotations drop-down. With false,
        /// the drop-down keeps its current state.
        /// </summary>
        private void UpdateAnnotateButton(bool enabled)
        {
            if (enabled)
            {
                this.PhaseTerminatorsToolStripDropDownButton.Enabled = true;
            }
        }

        /// <summary>
        /// With running false, the wide status label is blanked. While running, it reads "Recording
        /// Data to Disk" on the darker colour, or a bold "Not Recording Data to Disk!" on yellow,
        /// depending on the hidden record flag. A new Font is built on each call from the toolbar
        /// label's size.
        /// </summary>
        private void UpdateOutputWarningLabel(bool running)
        {
            if (!running)
            {
                toolStripStatusLabel3.Text = "                ";
                toolStripStatusLabel3.Font = new System.Drawing.Font("Tahoma", OutputStatusLabel.Font.Size, FontStyle.Regular);
                toolStripStatusLabel3.BackColor = System.Drawing.SystemColors.Control;
            }
            else
            {
                if (this.enableOutputCheckBox.Checked)
                {
                    toolStripStatusLabel3.Text = "Recording Data to Disk";
                    toolStripStatusLabel3.Font = new System.Drawing.Font("Tahoma", OutputStatusLabel.Font.Size, FontStyle.Regular);
                    toolStripStatusLabel3.BackColor = Magic.ColorControlDarker;
                }
                else
                {
                    this.toolStripStatusLabel3.Text = "Not Recording Data to Disk!";
                    this.toolStripStatusLabel3.Font = new System.Drawing.Font("Tahoma", OutputStatusLabel.Font.Size, FontStyle.Bold);
                    this.toolStripStatusLabel3.BackColor = System.Drawing.Color.Yellow;
                }
            }
        }

        /// <summary>
        /// Called before every run request so the user cannot issue a second command while the
        /// engine changes state; the engine's answering event re-enables the right buttons. The
        /// method re-invokes itself on the UI thread when needed.
        /// </summary>
        private void DisableExecButtons()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(DisableExecButtons));
            }
            else
            {
                this.toolStripButtonStop.Enabled = false;
                this.toolStripButtonPause.Enabled = false;
                this.toolStripButtonStart.Enabled = false;
                this.toolStripButtonStartWithOutput.Enabled = false;
                this.toolStripButtonStepFwd.Enabled = false;
                this.toolStripButtonStepBack.Enabled = false;
            }
        }

        /// <summary>
        /// While running, only Stop and Pause are usable.
        /// </summary>
        private void UpdateExecButtons_started()
        {
            this.toolStripButtonStop.Enabled = true;
            this.toolStripButtonStart.Enabled = false;
            this.toolStripButtonStartWithOutput.Enabled = false;
            this.toolStripButtonPause.Enabled = true;
            this.toolStripButtonStepFwd.Enabled = false;
            this.toolStripButtonStepBack.Enabled = false;
        }

        /// <summary>
        /// Stop and Pause go off, and Start, Step Forward and record-start come back. Step Back is
        /// shown only when the protocol has a steppable producer, and its enabled state is left as
        /// it was.
        /// </summary>
        private void UpdateExecButtons_stopped()
        {
            this.toolStripButtonStop.Enabled = false;
            this.toolStripButtonStart.Enabled = true;
            this.toolStripButtonPause.Enabled = false;
            this.toolStripButtonStepFwd.Enabled = true;
            lock (mainLogic.Protocol.settings)
            {
                this.toolStripButtonStartWithOutput.Enabled = true;
            }
            if (mainLogic.Protocol.HasSteppableProducer)
            {
                this.toolStripButtonStepBack.Visible = true;
            }
            else
            {
                this.toolStripButtonStepBack.Visible = false;
            }
        }

        /// <summary>
        /// Recomputes toolbar visibility and enabling after the protocol changes. Visibility
        /// follows the kind of producer; enabling follows whether the protocol can run. Stop and
        /// Pause always end disabled, because a protocol change leaves the engine idle.
        /// </summary>
        private void UpdateExecButtons_protocolChanged()
        {
            if (mainLogic == null || mainLogic.Protocol == null)
            {
                this.toolStripButtonStart.Visible = false;
                this.toolStripButtonStartWithOutput.Visible = false;
                this.toolStripButtonStop.Visible = false;
                this.toolStripButtonPause.Visible = false;
                this.toolStripButtonStepFwd.Visible = false;
                this.toolStripButtonStepBack.Visible = false;
            }
            // Without any producer, no run control is shown. Step buttons appear only for a
            // steppable producer, for example one that replays recorded data.
            if (mainLogic.Protocol.HasProducer)
            {
                this.toolStripButtonStart.Visible = true;
                this.toolStripButtonStartWithOutput.Visible = true;
                this.toolStripButtonStop.Visible = true;
                this.toolStripButtonPause.Visible = true;
                if (mainLogic.Protocol.HasSteppableProducer)
                {
                    this.toolStripButtonStepBack.Visible = true;
                    this.toolStripButtonStepFwd.Visible = true;
                }
                else
                {
                    this.toolStripButtonStepBack.Visible = false;
                    this.toolStripButtonStepFwd.Visible = false;
                }
            }
            else
            {
                this.toolStripButtonStart.Visible = false;
                this.toolStripButtonStartWithOutput.Visible = false;
                this.toolStripButtonStop.Visible = false;
                this.toolStripButtonPause.Visible = false;
                this.toolStripButtonStepFwd.Visible = false;
                this.toolStripButtonStepBack.Visible = false;
            }
            // An empty protocol, or one with unsatisfied nodes, keeps every start and step button
            // disabled even when visible.
            if (mainLogic.Protocol.HasUnsatisfiedNodes || mainLogic.Protocol.Length == 0)
            {
                this.toolStripButtonStart.Enabled = false;
                this.toolStripButtonStartWithOutput.Enabled = false;
                this.toolStripButtonStepFwd.Enabled = false;
                this.toolStripButtonStepBack.Enabled = false;
            }
            else
            {
                this.toolStripButtonStart.Enabled = true;
                this.toolStripButtonStepFwd.Enabled = true;
                this.toolStripButtonStepBack.Enabled = true;
                this.toolStripButtonStartWithOutput.Enabled = true;
                // Step Back is enabled above and then reconsidered here: it stays off when the
                // producer is already at the start of its replay.
                if (!mainLogic.Protocol.HasProducerAtStartOfReplay)
                { this.toolStripButtonStepBack.Enabled = true; }
                else
                { this.toolStripButtonStepBack.Enabled = false; }
            }
            // general settings - don't depend on current running state
            this.toolStripButtonStop.Enabled = false;
            this.toolStripButtonPause.Enabled = false;
        }


        /// <summary>
        /// Sets the buttons for a paused engine. Step Forward is off at the end of replay, and Step
        /// Back is off at its start. Only the start button that matches the current run's mode
        /// comes back: with OutputEnabled true, only Play and Record resumes; otherwise only Play.
        /// A recording session therefore cannot be resumed without recording.
        /// </summary>
        private void UpdateExecButtons_paused()
        {
            toolStripButtonStop.Enabled = true;
            if (!mainLogic.Protocol.HasProducerAtEndOfReplay)
            {
                toolStripButtonStepFwd.Enabled = true;
            }
            else
            {
                toolStripButtonStepFwd.Enabled = false;
            }
            lock (mainLogic.Protocol.settings)
            {
                if (mainLogic.Protocol.settings.OutputEnabled)
                {
                    toolStripButtonStartWithOutput.Enabled = true;
                }
                else
                {
                    toolStripButtonStart.Enabled = true;
                }
            }
            toolStripButtonPause.Enabled = false;
            if (!mainLogic.Protocol.HasProducerAtStartOfReplay)
            { this.toolStripButtonStepBack.Enabled = true; }
            else
            { this.toolStripButtonStepBack.Enabled = false; }
        }

        /// <summary>
        /// This is an event handler, so we must be generic enough to obey both the initial invocation
        /// and invokaiton that happen when we need to Invoke() from the main GUI thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainLogic_Started(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Started event handled");
            MainLogicStarted();
        }

        /// <summary>
        /// Re-invokes itself on the UI thread before switching the toolbar to its running state and
        /// refreshing the status text.
        /// </summary>
        private void MainLogicStarted()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(MainLogicStarted));
                return;
            }

            UpdateToolBarItems_started();
            UpdateStatusBar();
        }


        /// <summary>
        /// This is an event handler, so we must be generic enough to obey both the initial invocation
        /// and invokaiton that happen when we need to Invoke() from the main GUI thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainLogic_SteppedFwd(object sender, EventArgs e)
        {
            PDebug.Tag(this, "SteppedFwd event handled");
            // A completed step leaves the engine held, so it gets the same UI treatment as a
            // pause.
            MainLogicPaused();
        }


        /// <summary>
        /// This is an event handler, so we must be generic enough to obey both the initial invocation
        /// and invokaiton that happen when we need to Invoke() from the main GUI thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainLogic_SteppedBack(object sender, EventArgs e)
        {
            PDebug.Tag(this, "SteppedBack event handled");
            MainLogicPaused();
        }

        /// <summary>
        /// Runs the stop click handler on the UI thread, whichever thread calls it.
        /// </summary>
        private void StopButtonClick()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(StopButtonClick));
            }
            else
            {
                stopToolStripMenuItem_Click(this, null);
            }
        }

        /// <summary>
        /// Chooses one status message, checked in order: no protocol, empty protocol, running, then
        /// runnable or not. A runnable protocol that is stopping or stopped shows "ready to run",
        /// and a paused one shows "ready to continue"; in any other state the label keeps its
        /// previous text. A non-runnable protocol gets the red hint to fix disconnected modules in
        /// the editor.
        /// </summary>
        public void UpdateStatusBar()
        {
            if (mainLogic.Protocol == null)
            {
                toolStripStatusLabel2.Text = "Create or load a workflow";
                toolStripStatusLabel2.BackColor = System.Drawing.Color.Yellow;
            }
            else if (mainLogic.Protocol.Length == 0)
            {
                toolStripStatusLabel2.Text = "Workflow is empty";
                toolStripStatusLabel2.BackColor = System.Drawing.Color.Yellow;
            }
            else if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Running)
            {
                toolStripStatusLabel2.Text = "Workflow Running ...";
                toolStripStatusLabel2.BackColor = System.Drawing.Color.LimeGreen;
            }
            else
            {
                if (mainLogic.Protocol.IsRunnable)
                {
                    if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Stopping ||
                        mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Stopped)
                    {
                        toolStripStatusLabel2.Text = "Workflow stopped, ready to run";
                        toolStripStatusLabel2.BackColor = System.Drawing.Color.LimeGreen;
                    }
                    if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Paused)
                    {
                        toolStripStatusLabel2.Text = "Workflow Paused, ready to continue";
                        toolStripStatusLabel2.BackColor = System.Drawing.Color.LimeGreen;
                    }
                }
                else
                {
                    toolStripStatusLabel2.Text = "Workflow cannot run (fix disconnected modules using the editor - press F12)";
                    toolStripStatusLabel2.BackColor = System.Drawing.Color.Red;
                }
            }
        }

        /// <summary>
        /// The shared "something changed" path, also called directly with null arguments by the
        /// settings, phase and colour handlers. It marks the workflow dirty and refreshes Save.
        /// </summary>
        void TabbedLayoutContainer_SettingsChanged(object sender, EventArgs e)
        {
            protocolIsDirty = true;
            PDebug.Tag(this, "Protocol made dirty by change in settings");
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Forwards select, delete and custom-name commands from a node display to the editor,
        /// translating the node's hash key into its protocol index. Commands are dropped when no
        /// editor is open, and an unknown command type throws.
        /// </summary>
        void TabbedLayoutContainer_NewCommand(object sender, ZenbeLor.Mobius.Logic.NodeGuiCommandEventArgs e)
        {
            if (protocolEditorForm != null)
            {
                int index = mainLogic.Protocol.IndexFromHashKey(e.HashKey);

                if (e.CommandType == ZenbeLor.Mobius.Logic.NodeGuiCommandEventArgs.Type.Select)
                {
                    protocolEditorForm.SelectNode(index);
                }
                else if (e.CommandType == ZenbeLor.Mobius.Logic.NodeGuiCommandEventArgs.Type.Delete)
                {
                    protocolEditorForm.DeleteNode(index);
                }
                else if (e.CommandType == ZenbeLor.Mobius.Logic.NodeGuiCommandEventArgs.Type.CustomName)
                {
                    protocolEditorForm.CustomName(index);
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid command");
                }
            }
        }
        /// <summary>
        /// Handler for response to a new node being built in the GUI - records node modifications in the protocol
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TabbedLayoutContainer_NodeGuiCreated(object sender, NodeGuiCreatedEventArgs e)
        {
            // An empty protocol has nothing to update, and returns here without marking the
            // workflow dirty.
            if (mainLogic.Protocol.Length == 0)
                return;
            int index = mainLogic.Protocol.IndexFromHashKey(e.NodeHashCode);
            PDebug.Tag(this, "index: " + index);
            // An index of -1 means the hash key matches no node. The layout is then not stored,
            // but the workflow is still marked dirty and the buttons are recomputed.
            if (index != -1)
            {
                Node n = mainLogic.Protocol.NodeList.Nodes[index];
                n.SetNodeLayoutInfo(e.IsResizable, e.Location.X, e.Location.Y, e.Size.Height, e.Size.Width, e.TabPageIndex);
            }
            protocolIsDirty = true;
            UpdateSaveMenuItems();
            UpdateExecButtons_protocolChanged();
        }

        protected void TabbedLayoutContainer_NodeGuiLocationChanged(object sender, NodeGuiLocationChangedEventArgs e)
        {
            if (mainLogic.Protocol.Length == 0)
                return;
            // Negative coordinates are clamped to zero before storing; a display dragged to (-12,
            // 40) is saved at (0, 40).
            int x = (e.Location.X < 0) ? 0 : e.Location.X;
            int y = (e.Location.Y < 0) ? 0 : e.Location.Y;
            int index = mainLogic.Protocol.IndexFromHashKey(e.NodeHashCode);
            PDebug.Tag(this, "index: " + index);
            if (index != -1)
            {
                Node n = mainLogic.Protocol.NodeList.Nodes[index];
                n.LayoutInfo.X = x;
                n.LayoutInfo.Y = y;
            }
            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }

        protected void TabbedLayoutContainer_NodeGuiSizeChanged(object sender, NodeGuiSizeChangedEventArgs e)
        {
            if (mainLogic.Protocol.Length == 0)
                return;
            int index = mainLogic.Protocol.IndexFromHashKey(e.NodeHashCode);
            if (index != -1)
            {
                Node n = mainLogic.Protocol.NodeList.Nodes[index];
                // Negative sizes are stored as zero, each dimension separately.
                n.LayoutInfo.Height = (e.Size.Height < 0) ? 0 : e.Size.Height;
                n.LayoutInfo.Width = (e.Size.Width < 0) ? 0 : e.Size.Width;
            }
            PDebug.Tag(this, "index: " + index);
            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }



        /// <summary>
        /// Any protocol change from MainLogic marks the workflow dirty and refreshes the run
        /// buttons, status text and Save menu.
        /// </summary>
        void MainLogic_ProtocolChanged(object sender, EventArgs e)
        {
            protocolIsDirty = true;
            UpdateExecButtons_protocolChanged();
            UpdateStatusBar();
            UpdateSaveMenuItems();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shown modally, then disposed as soon as it closes.
            AboutBox1 aboutBox = new AboutBox1();
            aboutBox.ShowDialog();
            aboutBox.Dispose();
        }

        private void UpdateTitleBar()
        {
            // The revision and time from SvnInfo are appended in every case. The file name appears
            // only once the workflow has a file, and the "HEAD #" prefix only when headNum is 0 or
            // more.
            string svnInfo = string.Format("-- [Rev {0} on {1}]", SvnInfo.Revision, SvnInfo.DateAndTime);
            if (currentProtocolFilename == null)
            {
                this.Text = string.Format("{0} {1} {2}", ProductNameString, SvnInfo.VersionNumber, svnInfo);
            }
            else
            {
                if (headNum >= 0)
                {
                    this.Text = string.Format("HEAD #{0} : {1} {2} -- {3} {4}", (headNum + 1), ProductNameString, SvnInfo.VersionNumber, Path.GetFileName(currentProtocolFilename), svnInfo);
                }
                else
                {
                    this.Text = string.Format("{0} {1} -- {2} {3}", ProductNameString, SvnInfo.VersionNumber, Path.GetFileName(currentProtocolFilename), svnInfo);
                }
            }
        }

        private void UpdateMobiusVersionInProtocol()
        {
            if (this.currentProtocolFilename != null)
            {
                // Stored as product, version number and revision joined by hyphens. It is written
                // only for a workflow that has a file, so templates opened as untitled keep their
                // stored value.
                mainLogic.Protocol.settings.MobiusVersion = string.Format("{0}-{1}-{2}", ProductNameString, SvnInfo.VersionNumber, SvnInfo.Revision);
            }
        }

        void WritePersistentPathToRegistry()
        {
            RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;

            string subKey = string.Format("Software\\{0}\\{1}", SvnInfo.CopyrightHolder, SvnInfo.Name);

            try
            {
                RegistryKey key = rk.CreateSubKey(subKey);
                if (key != null)
                {
                    key.SetValue("open_path", persistentOpenPath);
                    key.Close();
                }
            }
            catch
            {
                Console.WriteLine("Unable to open the RUN subkey!");
            }
            rk.Close();
        }

        /// <summary>
        /// Loads a workflow and resets the UI around it. It returns false, after showing any error,
        /// when the name is empty or LoadProtocolFromFile returns an error string; a null string
        /// means success. The startup folder with a trailing backslash is passed as the base path.
        /// </summary>
        private bool OpenProtocolFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            string errorMessage = mainLogic.LoadProtocolFromFile(System.Windows.Forms.Application.StartupPath + "\\", filename);
            if (errorMessage != null)
            {
                MessageBox.Show(this, errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            currentProtocolFilename = filename;

            // Runs after currentProtocolFilename is set, because the version stamp is skipped for
            // a workflow without a file.
            UpdateMobiusVersionInProtocol();

            // An open editor is rebuilt and repainted for the new protocol.
            if (protocolEditorForm != null)
            {
                protocolEditorForm.DefineEditorViews();
                protocolEditorForm.Repaint();
            }
            // Assigning these controls fires their change handlers, which write the settings back
            // and mark the workflow dirty. protocolIsDirty is therefore cleared only afterwards.
            // The stored OutputVersion must be at least 1 to suit the spinner.
            enableOutputCheckBox.Checked = mainLogic.Protocol.settings.OutputEnabled;
            versionSpinner.Value = mainLogic.Protocol.settings.OutputVersion;
            protocolIsDirty = false;

            UpdateExecButtons_protocolChanged();
            UpdateStatusBar();
            UpdateSaveMenuItems();

            WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;
            // true lets Edit be enabled even for a loaded workflow that is empty.
            UpdateEditorEnabledState(true);
            layoutToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = true;
            UpdateTitleBar();
            WorkingDirectoryToolStripDropDownButton.Visible = true;
            PhaseTerminatorsToolStripDropDownButton.Visible = true;
            return true;
        }

        /// <summary>
        /// Open the protocol from the given filename
        /// </summary>
        /// <param name="filename"></param>
        public void OpenProtocolFileFromCommandLine(string filename)
        {
            // An empty or null name is ignored, so starting without a file argument leaves the
            // window blank.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            OpenProtocolFile(filename);
        }



        /// <summary>
        /// Only asks the engine to stop. The buttons stay disabled until the stopped event restores
        /// them.
        /// </summary>
        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisableExecButtons();
            UpdateAnnotateButton(false);

            mainLogic.RequestStop();
        }

        private void toolStripButtonPause_Click(object sender, EventArgs e)
        {
            // Buttons are disabled first; the paused event re-enables the right ones.
            PDebug.Tag(this, "Pause clicked");
            DisableExecButtons();
            mainLogic.RequestPause();
        }

        private void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Plain Play clears the record flag, which also sets OutputEnabled to false in the
            // protocol settings and marks it dirty.
            enableOutputCheckBox.Checked = false;
            UpdateAnnotateButton(false);
            ExecuteStartButton();
        }

        /// <summary>
        /// Shared start path for Play and Play-and-Record; the hidden record flag chooses between
        /// them. The editor is closed and node displays are disabled, so the protocol cannot change
        /// while running. If RequestStart returns an error, MainLogicStopped restores the idle UI
        /// and shows it.
        /// </summary>
        private void ExecuteStartButton()
        {
            // Reads the record flag, so callers must set the checkbox before calling this.
            UpdateOutputWarningLabel(true);
            DisableExecButtons();
            editToolStripMenuItem.Enabled = false;
            if (protocolEditorForm != null)
            {
                protocolEditorForm.Close();
            }
            layoutToolStripMenuItem.Enabled = false;
            newToolStripMenuItem.Enabled = true;
            openToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = false;
            loadToolStripMenuItem.Enabled = false;
            settingsToolStripMenuItem.Enabled = false;
            activationToolStripMenuItem.Enabled = false;
            tabbedLayoutContainer.DisableNodeGuis();
            // Pending layout edits are written into the protocol before the engine starts, so
            // positions changed just before Start are kept.
            tabbedLayoutContainer.FlushModifications();
            string error = mainLogic.RequestStart(enableOutputCheckBox.Checked);

            if (error != null)
            {
                MainLogicStopped(error);
            }
        }

        /// <summary>
        /// Same preparation as a start, followed by one forward step. On success the toolbar is
        /// darkened and the stepped event handles the buttons; on error the idle UI comes back with
        /// the message.
        /// </summary>
        private void toolStripButtonStepFwd_Click(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Step forward clicked");
            DisableExecButtons();
            editToolStripMenuItem.Enabled = false;
            if (protocolEditorForm != null)
            {
                protocolEditorForm.Close();
            }
            layoutToolStripMenuItem.Enabled = false;
            newToolStripMenuItem.Enabled = true;
            openToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = false;
            loadToolStripMenuItem.Enabled = false;
            settingsToolStripMenuItem.Enabled = false;
            activationToolStripMenuItem.Enabled = false;
            tabbedLayoutContainer.DisableNodeGuis();
            tabbedLayoutContainer.FlushModifications();

            // A null return means the step was accepted.
            string error = mainLogic.RequestStepFwd();

            if (error != null)
            {
                this.MainLogicStopped(error);
            }
            else
                toolStrip1.BackColor = Magic.ColorControlDarker;
        }

        /// <summary>
        /// Prepares like a step forward and asks the engine to step back. The darker toolbar is set
        /// without checking a result, because RequestStepBack returns none here.
        /// </summary>
        private void toolStripButtonStepBack_Click(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Step back clicked");
            DisableExecButtons();
            editToolStripMenuItem.Enabled = false;
            if (protocolEditorForm != null)
            {
                protocolEditorForm.Close();
            }
            newToolStripMenuItem.Enabled = true;
            openToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = false;
            loadToolStripMenuItem.Enabled = false;
            settingsToolStripMenuItem.Enabled = false;
            activationToolStripMenuItem.Enabled = false;
            tabbedLayoutContainer.DisableNodeGuis();
            tabbedLayoutContainer.FlushModifications();

            // If the engine is still stopping, layout edits are flushed a second time before the
            // step back is requested.
            if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Stopping)
            {
                tabbedLayoutContainer.FlushModifications();
            }
            mainLogic.RequestStepBack();
            toolStrip1.BackColor = Magic.ColorControlDarker;
        }



        /// <summary>
        /// With an empty workflow the message loop is ended at once. The exit handler is subscribed
        /// in every case, so when the engine reports NodeLogicExited after RequestExit, the
        /// application exits.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (mainLogic.Protocol.Length == 0)
            {
                MainLogic_Exited(this, null);
            }
            mainLogic.NodeLogicExited += new EventHandler(MainLogic_Exited);
            mainLogic.RequestExit();
        }

        /// <summary>
        /// Opens the editor once and reuses it on later calls, restoring it if minimised and
        /// bringing it forward. Both branches then point the editor and the container at the
        /// selected tab and focus the protocol list.
        /// </summary>
        private void OpenTheZenbeLorMobiusApplicationEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (protocolEditorForm == null)
            {
                protocolEditorForm = new ProtocolEditorMainForm(mainLogic);

                protocolEditorForm.FormClosed += new FormClosedEventHandler(ProtocolEditorForm_FormClosed);
                protocolEditorForm.SelectedNodeChanged += new EventHandler(ProtocolEditorForm_SelectedNodeChanged);
                // TopMost keeps the editor above the main window while layout is changed on the
                // tabs.
                protocolEditorForm.TopMost = true;
                protocolEditorForm.Show();
            }
            else
            {// editor is already open - just bring it to front
                if (protocolEditorForm.WindowState == FormWindowState.Minimized)
                {
                    protocolEditorForm.WindowState = FormWindowState.Normal;
                }
                protocolEditorForm.Activate();
                protocolEditorForm.BringToFront();
            }
            // Set the editor to view the current tab
            protocolEditorForm.CurrentTabIndex = tabControl1.SelectedIndex;
            // Editor and container must agree on the current tab, so new displays land on the
            // visible page.
            tabbedLayoutContainer.SetCurrentTabIndex(tabControl1.SelectedIndex);

            protocolEditorForm.GiveFocusToProtocolList();
        }

        /// <summary>
        /// Recolours every node display's title bar to show the editor's selection and its links.
        /// </summary>
        void ProtocolEditorForm_SelectedNodeChanged(object sender, EventArgs e)
        {
            int num = mainLogic.Protocol.Length;

            // An empty protocol has no displays to recolour.
            if (num == 0)
                return;

            // Remember to make all titlebars INACTIVE firstlast, so the selected index can have its titlebar set ACTIVE last
            Node.State[] newStates = new Node.State[num];
            // All nodes start Inactive, so only the selection and its links are highlighted
            // afterwards.
            for (int i = 0; i < num; i++)
            {
                newStates[i] = Node.State.Inactive;
            }

            int selIndex = mainLogic.Protocol.SelectedNodeIndex;

            // An out-of-range selection, including the -1 set when the editor closes, leaves every
            // node Inactive.
            if (selIndex >= 0 && selIndex < num)
            {
                newStates[selIndex] = Node.State.Switching;

                // Providers of the selected node get FollowingSwitch and receivers get
                // PrecedingSwitch. With four nodes, selection 1, providers [0] and receivers [3],
                // the states become FollowingSwitch, Switching, Inactive, PrecedingSwitch.
                int[] providerIndices = mainLogic.Protocol.GetProviderIndicesOfIndex(selIndex);
                if (providerIndices != null)
                {
                    for (int i = 0; i < providerIndices.Length; i++)
                    {
                        newStates[providerIndices[i]] = Node.State.FollowingSwitch;
                    }
                }

                int[] receiverIndices = mainLogic.Protocol.GetReceiverIndicesOfIndex(selIndex);
                if (receiverIndices != null)
                {
                    for (int i = 0; i < receiverIndices.Length; i++)
                    {
                        newStates[receiverIndices[i]] = Node.State.PrecedingSwitch;
                    }
                }
            }

            // Displays are matched by each node's hash code, the same key the layout events carry
            // as NodeHashCode.
            int[] newHashCodes = new int[num];
            for (int i = 0; i < num; i++)
            {
                newHashCodes[i] = mainLogic.Protocol.NodeList.GetNodeFromIndex(i).GetHashCode();
            }
            tabbedLayoutContainer.UpdateTitlebarColors(newHashCodes, newStates);

        }

        /// <summary>
        /// Disposes and forgets the editor, clears the protocol selection and recolours every title
        /// bar as inactive.
        /// </summary>
        void ProtocolEditorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (protocolEditorForm != null)
            {
                protocolEditorForm.Dispose();
            }
            protocolEditorForm = null;
            mainLogic.Protocol.SelectedNodeIndex = -1;
            ProtocolEditorForm_SelectedNodeChanged(this, EventArgs.Empty);
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A false result means the user refused to abort a running or paused workflow, so the
            // close is cancelled.
            bool keepGoing = WarnIfProcedureActive();
            if (!keepGoing)
            {
                e.Cancel = true;
                return;
            }
            // While the engine is not stopped (or idle in the Exited state start-up and Close leave),
            // the close is cancelled and the engine is aborted and told to exit; the exit handler
            // ends the application once it reports back. The unsaved-changes prompt is not shown on this path.
            if (mainLogic.Protocol.Length != 0 && mainLogic.CurrentExecutionState != MainLogic.ExecutionState.Stopped && mainLogic.CurrentExecutionState != MainLogic.ExecutionState.Stopping)
            {
                e.Cancel = true;
                mainLogic.NodeLogicExited += new EventHandler(MainLogic_Exited);
                mainLogic.RequestAbort();
                mainLogic.RequestExit();
            }
            else
            {
                // Flushes layout edits first, so the dirty check sees them; cancelling the prompt
                // keeps the window open, and the service host closes only when the window really
                // closes.
                tabbedLayoutContainer.FlushModifications();
                if (WarnIfProtocolDirty())
                {
                    e.Cancel = true;
                    return;
                }
                if (host != null)
                    host.Close();
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Save file: " + this.currentProtocolFilename);
            tabbedLayoutContainer.FlushModifications();
            // A workflow without a file is routed to Save As, which asks for a name.
            if (currentProtocolFilename == null)
            {
                this.saveAsToolStripMenuItem_Click(sender, e);
                return;
            }
            mainLogic.Protocol.SaveToFile(currentProtocolFilename);
            protocolIsDirty = false;
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Used with Invoke so the warning helpers can return their answer from the UI thread.
        /// </summary>
        private delegate bool BoolReturnInvoker();

        private delegate void OneStringMethodInvoker(string message);

        /// <summary>
        /// Save is enabled only when the workflow is dirty and has a file. When it is dirty without
        /// a file, Save keeps its current state; when clean, Save is disabled. Save As is enabled
        /// on every call, and Close disables it again afterwards.
        /// </summary>
        private void UpdateSaveMenuItems()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateSaveMenuItems));
            }
            else
            {
                if (protocolIsDirty)
                {
                    if (currentProtocolFilename != null)
                    {
                        saveToolStripMenuItem.Enabled = true;
                    }
                }
                else
                {
                    saveToolStripMenuItem.Enabled = false;
                }
                saveAsToolStripMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// Asks for a file name, then stores the workflow's base name and saves. On success it
        /// records the file's folder as the persistent open path and in the registry, and enables
        /// record-start and the folder and phase drop-downs. Cancelling changes nothing but the
        /// menu refresh.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tabbedLayoutContainer.FlushModifications();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = string.Format(@"protocol files (*.{0})|*.{0}|All files (*.*)|*.*", "moflo");
            saveFileDialog.FilterIndex = 0;
            // Without a remembered folder, the dialog starts on the desktop.
            if (string.IsNullOrEmpty(this.persistentOpenPath))
            {
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            else
            {
                saveFileDialog.InitialDirectory = persistentOpenPath;
            }
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = "moflo";
            saveFileDialog.Title = "Save workflow as";
            saveFileDialog.ValidateNames = true;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                PDebug.Tag(this, "Save as file: " + saveFileDialog.FileName);
                currentProtocolFilename = saveFileDialog.FileName;
                // The base name is set before SaveToFile so the saved file already carries it; the
                // working-folder tooltip reads BaseDirectory afterwards.
                mainLogic.Protocol.settings.SetWorkflowBaseName(currentProtocolFilename);
                mainLogic.Protocol.SaveToFile(saveFileDialog.FileName);
                protocolIsDirty = false;
                UpdateTitleBar();
                WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;

                // write out persistent path
                System.IO.FileInfo fi = new System.IO.FileInfo(saveFileDialog.FileName);
                // The folder of the chosen file becomes the start folder for the next open or save
                // dialog.
                persistentOpenPath = fi.DirectoryName;
                WritePersistentPathToRegistry();
                toolStripButtonStartWithOutput.Enabled = true;
                WorkingDirectoryToolStripDropDownButton.Visible = true;
                PhaseTerminatorsToolStripDropDownButton.Visible = true;
            }
            saveFileDialog.Dispose();
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Returns true when the user chose Cancel, meaning the caller must abort its action.
        /// Yes saves first and returns false, or true when the workflow is still unsaved (Save As
        /// cancelled); No discards and returns false. A clean or empty workflow returns false
        /// without asking.
        /// </summary>
        private bool WarnIfProtocolDirty()
        {
            if (this.InvokeRequired)
            {
                return (bool)Invoke(new BoolReturnInvoker(WarnIfProtocolDirty));
            }
            if (protocolIsDirty && mainLogic.Protocol.Length > 0)
            {
                DialogResult result = MessageBox.Show(this, "There are unsaved changes.\nWould you like to save the current protocol?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    saveToolStripMenuItem_Click(null, null);
                    if (protocolIsDirty)
                    {
                        return true;
                    }
                }
                if (result == DialogResult.Cancel)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true to let the caller proceed. When the engine is neither stopped nor stopping,
        /// it asks whether to abort; answering No returns false.
        /// </summary>
        private bool WarnIfProcedureActive()
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new BoolReturnInvoker(WarnIfProcedureActive));
            }
            if (mainLogic.CurrentExecutionState != MainLogic.ExecutionState.Stopped && mainLogic.CurrentExecutionState != MainLogic.ExecutionState.Stopping)
            {
                DialogResult result = MessageBox.Show(this, "The workflow is running or paused.\nAbort and exit?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // When a workflow is already loaded, a second copy of the application is started with
            // the argument "blank", and this window keeps its workflow.
            if (mainLogic.Protocol.Length != 0)
            {
                string exePath = Path.Combine(System.Windows.Forms.Application.StartupPath, "ZenbeLor.Mobius.Application.exe");
                Process.Start(exePath, "blank");
                return;
            }

            // With no node library loaded, it tries the default library file main.xml in the
            // electrophysiology folder under mobius_files\libraries in the startup folder. A load
            // error is only reported, and the new workflow still opens.
            if (mainLogic.NodeLibrary.Length == 0)
            {
                // No node library is loaded - let's try to load the default one
                string libraryFile = string.Format(@"{0}\{1}{2}\{3}", System.Windows.Forms.Application.StartupPath, @"mobius_files\libraries\", "electrophysiology", @"main.xml").Replace('\\', Path.DirectorySeparatorChar);
                string errorMessage = mainLogic.NodeLibrary.LoadFromFile(libraryFile);
                if (errorMessage != null)
                {
                    MessageBox.Show(this, errorMessage, "Unable to load default library", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // A fresh workflow starts clean.
            protocolIsDirty = false;
            UpdateExecButtons_protocolChanged();
            UpdateStatusBar();
            UpdateSaveMenuItems();
            WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;
            // The first tab is always named "Main". If adding it fails, the method returns before
            // the editor opens.
            if (tabbedLayoutContainer.NumTabPages < 1)
            {
                if (!AddTab())
                {
                    return;
                }
            }
            // Opens the editor for the new workflow, or, if it is already open, rebuilds its views
            // and points it at the current tab.
            if (protocolEditorForm == null)
            {
                OpenTheZenbeLorMobiusApplicationEditorToolStripMenuItem_Click(null, null);
            }
            else
            {
                protocolEditorForm.DefineEditorViews();
                protocolEditorForm.Repaint();
                protocolEditorForm.CurrentTabIndex = tabControl1.SelectedIndex;
                tabbedLayoutContainer.SetCurrentTabIndex(tabControl1.SelectedIndex);
            }
            // true allows Edit even though the new workflow has no nodes yet.
            UpdateEditorEnabledState(true);
            layoutToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = true;
        }

        private void userGuideToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The guide is an HTML file under the startup folder. Process.Start hands it to the
            // shell's default handler on Windows (WINDIR set) and to xdg-open elsewhere, and a
            // launch failure (no xdg-open) is shown as a message.
            string userGuideFile = (System.Windows.Forms.Application.StartupPath + @"\mobius_files\libraries\electrophysiology\user_guide\user_guide\user_guide.html").Replace('\\', Path.DirectorySeparatorChar);
            if (System.IO.File.Exists(userGuideFile) == true)
            {
                try
                {
                    Process.Start(System.Environment.GetEnvironmentVariable("WINDIR") == null ? new ProcessStartInfo("xdg-open", "\"" + userGuideFile + "\"") : new ProcessStartInfo(userGuideFile));
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Found User Guide file but failed to open it in browser: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("Cannot find user guide at " + userGuideFile);
            }
        }

        /// <summary>
        /// Moving onto the menu flushes pending layout edits, so menu commands such as Save see
        /// current positions.
        /// </summary>
        private void menuStrip1_MouseEnter(object sender, EventArgs e)
        {
            tabbedLayoutContainer.FlushModifications();
        }

        /// <summary>
        /// Also used by the remote SwitchToThisWindow call. It flushes edits and syncs the
        /// container's current tab before a toolbar command runs.
        /// </summary>
        private void toolStrip1_MouseEnter(object sender, System.EventArgs e)
        {
            tabbedLayoutContainer.FlushModifications();
            tabbedLayoutContainer.SetCurrentTabIndex(tabControl1.SelectedIndex);
        }

        private void addTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddTab();
        }

        /// <summary>
        /// The first tab is named "Main" without asking. Later tabs take a name from the dialog,
        /// and a cancelled dialog or empty name adds nothing and returns false. A successful add
        /// marks the workflow dirty.
        /// </summary>
        private bool AddTab()
        {
            string tabName = null;
            if (tabbedLayoutContainer.NumTabPages == 0)
            {
                tabName = "Main";
            }
            else
            {
                TabNameDialog tabNameDialog = new TabNameDialog();

                DialogResult result = tabNameDialog.ShowDialog(this);

                if (result == DialogResult.OK)
                {
                    tabName = tabNameDialog.TabName;
                }
                tabNameDialog.Dispose();
            }

            if (string.IsNullOrEmpty(tabName))
            {
                return false;
            }

            tabbedLayoutContainer.AddTab(tabName);

            protocolIsDirty = true;
            UpdateSaveMenuItems();
            return true;
        }

        private void deleteTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedTab = tabControl1.SelectedIndex;
            if (!tabbedLayoutContainer.RemoveTabAt(selectedTab))
            {
                return;
            }

            // After a tab is removed, nodes on later tabs move down one index. Deleting tab 1 of
            // three puts nodes from tab 2 on tab 1. Nothing changes if the container refuses the
            // removal.
            mainLogic.Protocol.DecrementTabIndexAfter(selectedTab);
            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            int selectedTab = tabControl1.SelectedIndex;
            if (protocolEditorForm != null)
            {
                protocolEditorForm.CurrentTabIndex = selectedTab;
            }
            // The static container is created only after InitializeComponent, so selection events
            // before that find it null.
            if (tabbedLayoutContainer != null)
            {
                tabbedLayoutContainer.SetCurrentTabIndex(selectedTab);
            }
        }

        private void renameTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedTab = tabControl1.SelectedIndex;
            if (selectedTab < 0)
            {
                return;
            }

            TabNameDialog tabNameDialog = new TabNameDialog();
            tabNameDialog.TabName = tabControl1.TabPages[selectedTab].Text;
            DialogResult result = tabNameDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                string tabName = tabNameDialog.TabName;
                // An empty name from the dialog leaves the tab as it was; otherwise both the tab
                // page and the container are renamed and the workflow is marked dirty.
                if (tabName.Length > 0)
                {
                    tabControl1.TabPages[selectedTab].Text = tabName;
                    tabbedLayoutContainer.RenameTab(selectedTab, tabName);
                    protocolIsDirty = true;
                    UpdateSaveMenuItems();
                }
            }
            tabNameDialog.Dispose();
        }

        private void deleteAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Removes tabs from the last one down and stops at the first removal the container
            // refuses; the dirty mark is then skipped.
            while (tabbedLayoutContainer.NumTabPages > 0)
            {
                if (!tabbedLayoutContainer.RemoveTabAt(tabbedLayoutContainer.NumTabPages - 1))
                {
                    return;
                }
            }
            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// The editor is closed first, so its closed handler clears the selection while the
        /// protocol is still loaded. If the unsaved-changes prompt is cancelled, nothing else
        /// happens. Otherwise the engine is told to exit, the protocol is reset, and phases, tabs,
        /// working folder and menus return to the no-workflow state.
        /// </summary>
        public void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (protocolEditorForm != null)
            {
                protocolEditorForm.Close();
            }
            tabbedLayoutContainer.FlushModifications();
            if (WarnIfProtocolDirty())
            {
                return;
            }

            mainLogic.RequestExit();
            mainLogic.ResetProtocol();

            currentProtocolFilename = null;
            // Passing the now-null file name clears the workflow base name in settings.
            mainLogic.Protocol.settings.SetWorkflowBaseName(currentProtocolFilename);

            UpdateTitleBar();
            UpdateStatusBar();
            UpdateExecButtons_protocolChanged();
            UpdateSaveMenuItems();

            // Phases are cleared on the freshly reset protocol before the tabs and their displays
            // are removed.
            mainLogic.Protocol.DeleteAllPhases();
            tabbedLayoutContainer.RemoveAllTabs();

            closeToolStripMenuItem.Enabled = false;
            editToolStripMenuItem.Enabled = false;
            layoutToolStripMenuItem.Enabled = false;
            lock (mainLogic.Protocol.settings)
            {
                mainLogic.Protocol.settings.BaseDirectory = null;
            }
            WorkingDirectoryToolStripDropDownButton.ToolTipText = null;
            saveAsToolStripMenuItem.Enabled = false;
            WorkingDirectoryToolStripDropDownButton.Visible = false;
            PhaseTerminatorsToolStripDropDownButton.Visible = false;
        }

        /// <summary>
        /// These three wrappers forward to the Layout menu handlers with this form as sender.
        /// </summary>
        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            renameTabToolStripMenuItem_Click(this, EventArgs.Empty);
        }

        private void newTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            addTabToolStripMenuItem_Click(this, EventArgs.Empty);
        }

        private void deleteTabToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            deleteTabToolStripMenuItem_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the working folder in Explorer, found through the WINDIR environment variable, or
        /// elsewhere with xdg-open. The path is quoted so folders with spaces stay one argument. An
        /// empty working folder does nothing.
        /// </summary>
        private void BaseDirToolStripButton_Click(object sender, EventArgs e)
        {
            string path = null;
            string windowsDir;
            lock (mainLogic.Protocol.settings)
            {
                if (string.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
                {
                    return;
                }
                path = mainLogic.Protocol.settings.BaseDirectory;
            }
            windowsDir = System.Environment.GetEnvironmentVariable("WINDIR");
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = (windowsDir == null) ? "xdg-open" : Path.Combine(windowsDir, "explorer.exe");
            process.StartInfo.Arguments = "\"" + path + "\"";
            try
            {
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // No file browser on this system (no xdg-open): the folder is named instead.
                MessageBox.Show(this, path + "\n\n" + ex.Message, "Working Directory", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            process.Dispose();
        }

        /// <summary>
        /// Cleared while the engine runs, so cloning is refused during execution.
        /// </summary>
        private bool cloneExperimentEnabled = true;
        /// <summary>
        /// Copies every workflow file from the working folder to a folder chosen in the dialog,
        /// then opens the copy of the current workflow. It does nothing while running, for a
        /// workflow without a file, or when no working folder is set.
        /// </summary>
        private void cloneAllWorkflowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!cloneExperimentEnabled)
            {
                return;
            }
            if (this.currentProtocolFilename == null)
            {
                return;
            }
            string path = null;
            lock (mainLogic.Protocol.settings)
            {
                path = mainLogic.Protocol.settings.BaseDirectory;
            }
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            CloneExperimentDialog cloneDialog = new CloneExperimentDialog(path);
            if (cloneDialog.ShowDialog() == DialogResult.OK)
            {
                PDebug.Tag(this, String.Format("Source: {0}, Destination: {1}", path, cloneDialog.DestinationPath));
                // The file name is taken before the close below sets currentProtocolFilename to
                // null.
                string workflowFilename = Path.GetFileName(currentProtocolFilename);

                closeToolStripMenuItem_Click(this, EventArgs.Empty);

                // After a completed close, Save As is disabled and this is skipped. If the close
                // was cancelled at the unsaved-changes prompt, Save As is still enabled and the
                // workflow is saved in place first.
                if (saveAsToolStripMenuItem.Enabled)
                {
                    saveToolStripMenuItem_Click(this, EventArgs.Empty);
                }

                DirectoryInfo di = new DirectoryInfo(path);
                // Only top-level files with the workflow extension are copied, and existing files
                // at the destination are overwritten.
                FileInfo[] taskFiles = di.GetFiles(String.Format("*.{0}", "moflo"));

                foreach (FileInfo file in taskFiles)
                {
                    File.Copy(file.FullName, Path.Combine(cloneDialog.DestinationPath, file.Name), true);
                }
                OpenProtocolFile(Path.Combine(cloneDialog.DestinationPath, workflowFilename));
            }
            cloneDialog.Dispose();
        }

        /// <summary>
        /// Any exception thrown in the dialog or loading steps is caught and shown in a message
        /// box, so the menu command never crashes the window.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = string.Format("Workflow files (*.{0})|*.{0}|All files (*.*)|*.*", "moflo");
            openFileDialog.FilterIndex = 0;
            if (string.IsNullOrEmpty(persistentOpenPath))
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            else
            {
                openFileDialog.InitialDirectory = persistentOpenPath;
            }
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DefaultExt = "moflo";
            openFileDialog.Multiselect = false;
            openFileDialog.ShowReadOnly = false;
            openFileDialog.Title = "Open Workflow";
            openFileDialog.ValidateNames = true;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string openFile = openFileDialog.FileName;
                openFileDialog.Dispose();
                // When a workflow is already loaded, a second copy of the application is started
                // with the chosen file as its argument, leaving this window's workflow in place.
                if (mainLogic.Protocol.Length != 0)
                {
                    Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, "ZenbeLor.Mobius.Application.exe"), "\"" + openFile + "\"");
                    return;
                }
                // On success the file's folder is remembered in the field and the registry. A
                // failed load runs Close, which returns the UI to the no-workflow state.
                bool openedProtocol = OpenProtocolFile(openFile);
                if (openedProtocol)
                {
                    // write out persistent path
                    System.IO.FileInfo fi = new System.IO.FileInfo(openFile);
                    this.persistentOpenPath = fi.DirectoryName;
                    WritePersistentPathToRegistry();
                    saveAsToolStripMenuItem.Enabled = true;
                    // if there isn't a workflow base name, set it now.
                    if (string.IsNullOrEmpty(mainLogic.Protocol.settings.WorkflowBaseName))
                    {
                        // Files without a stored base name get one from the opened path.
                        mainLogic.Protocol.settings.SetWorkflowBaseName(openFile);
                    }
                }
                else
                {
                    closeToolStripMenuItem_Click(null, null);
                }
            }
            }catch(Exception ex){
                MessageBox.Show("openToolStripMenuItem_Click: " +  ex.Message);
            }
        }

        private void fromTemplatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = string.Format(@"protocol files (*.{0})|*.{0}|All files (*.*)|*.*", "moflo");
            openFileDialog.FilterIndex = 0;
            // The dialog starts in the Workflow Templates folder under mobius_files; GetParent on
            // the path with its trailing backslash yields that folder itself.
            string templateLocation = (System.Windows.Forms.Application.StartupPath + @"\mobius_files\Workflow Templates\").Replace('\\', Path.DirectorySeparatorChar);
            System.IO.DirectoryInfo di = System.IO.Directory.GetParent(templateLocation);
            openFileDialog.InitialDirectory = di.FullName;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DefaultExt = "moflo";
            openFileDialog.Multiselect = false;
            openFileDialog.ShowReadOnly = false;
            openFileDialog.Title = "Open Workflow Template";
            openFileDialog.ValidateNames = true;
            openFileDialog.RestoreDirectory = true;
            System.Console.WriteLine("InitialDirectory: " + openFileDialog.InitialDirectory);
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string openFile = openFileDialog.FileName;
                openFileDialog.Dispose();
                // A loaded workflow is kept, and the template opens in a second copy of the
                // application as for Open.
                if (mainLogic.Protocol.Length != 0)
                {
                    Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, "ZenbeLor.Mobius.Application.exe"), "\"" + openFile + "\"");
                    return;
                }
                bool openedProtocol = OpenProtocolFile(openFile);
                if (openedProtocol)
                {
                    // The template opens as an untitled workflow, with no file and no working
                    // folder. Save then asks for a new location and the template file is not
                    // overwritten.
                    mainLogic.Protocol.settings.BaseDirectory = null;
                    WorkingDirectoryToolStripDropDownButton.ToolTipText = null;
                    currentProtocolFilename = null;
                    UpdateTitleBar();
                    UpdateSaveMenuItems();
                }
                else
                {
                    closeToolStripMenuItem_Click(null, null);
                }
            }
        }

        private void activationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ActivationDialog ad = new ActivationDialog(mainLogic.CopyProtection);
            DialogResult dr = ad.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                // After the activation dialog reports OK, the current workflow is closed, with the
                // usual unsaved-changes prompt, before keys are reread. Editing rights then follow
                // the new keys.
                closeToolStripMenuItem_Click(null, null);
                mainLogic.CopyProtection.ReadKeysFile();
                UpdateEditorEnabledState(false);
            }
        }

        private void toolStripButtonStartWithOutput_Click(object sender, EventArgs e)
        {
            // Recording needs a working folder. Without one, Save As runs first, and if the user
            // cancels it, the second check returns without starting.
            if (string.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
            {
                saveAsToolStripMenuItem_Click(this, EventArgs.Empty);
            }
            if (string.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
            {
                return;
            }
            // Setting the flag also stores OutputEnabled = true in the protocol settings before
            // the start request reads it.
            enableOutputCheckBox.Checked = true;
            UpdateAnnotateButton(false);
            ExecuteStartButton();
        }

        private void AnnotateStripButton_Click(object sender, EventArgs e)
        {
            AnnotateDialog ad = new AnnotateDialog();
            DialogResult dr = ad.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                // The phase name from the dialog is marked in the protocol; the settings-changed
                // path then marks the workflow dirty.
                mainLogic.Protocol.MarkPhase(ad.PhaseName);
                TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);
            }
            ad.Dispose();
        }

        private void deleteLastTerminatorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both delete commands change the protocol's phase list and then mark the workflow
            // dirty the same way.
            mainLogic.Protocol.DeleteLastPhase();
            TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);

        }

        private void deleteAllTerminatorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mainLogic.Protocol.DeleteAllPhases();
            TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);

        }

        private void chartColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ColorDialog colorDialog = new ColorDialog();
            colorDialog.SolidColorOnly = true;
            colorDialog.AllowFullOpen = true;
            colorDialog.AnyColor = true;
            DialogResult result = colorDialog.ShowDialog();

            if (result == DialogResult.OK)
            {
                // The colour is stored in the protocol settings, so it is saved, and applied to
                // the current charts at once.
                mainLogic.Protocol.settings.ChartBackColor = colorDialog.Color;
                tabbedLayoutContainer.UpdateChartColors(colorDialog.Color);
                TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);
            }
        }

        private void changeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;
            if (string.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
            {
                // The folder browser starts at the current working folder, or at the remembered
                // open path when none is set.
                folderBrowserDialog.SelectedPath = persistentOpenPath;
            }
            else
            {
                folderBrowserDialog.SelectedPath = mainLogic.Protocol.settings.BaseDirectory;
            }
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                String dirPath = folderBrowserDialog.SelectedPath;
                folderBrowserDialog.Dispose();
                // The chosen folder becomes both the working folder and the start folder for later
                // dialogs. An exception is reported under the open handler's name. The workflow
                // file does not store the working folder (saving resets it to the file's folder),
                // so the workflow is not marked dirty.
                this.persistentOpenPath = dirPath;
                mainLogic.Protocol.settings.BaseDirectory = dirPath;
                WorkingDirectoryToolStripDropDownButton.ToolTipText = dirPath;
            }
            }catch(Exception ex){
                MessageBox.Show("openToolStripMenuItem_Click: " + ex.Message);
            }
        }

        private void stopToolStripMenuItem_Click_1(object sender, EventArgs e)
        {

        }

        private void playToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void recordToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void stepBackToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void stepForwardToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ZenbeLor.Mobius.Application.SettingsDialog.SettingsDialog settingsDialog = new ZenbeLor.Mobius.Application.SettingsDialog.SettingsDialog();
            settingsDialog.DoNotSaveHash = mainLogic.Protocol.DoNotSaveHash;
            settingsDialog.DoNotVerifyHash = mainLogic.Protocol.DoNotVerifyHash;

            DialogResult result = settingsDialog.ShowDialog(this);

            if (result == DialogResult.OK)
            {
                // The two hash options are copied into the protocol only when the dialog returns
                // OK.
                mainLogic.Protocol.DoNotSaveHash = settingsDialog.DoNotSaveHash;
                mainLogic.Protocol.DoNotVerifyHash = settingsDialog.DoNotVerifyHash;
            }
        }




        #region IMobiusService Members

        /// <summary>
        /// Remote Play and Record both advance the engine through RequestStepFwd. They differ only
        /// in the hidden record flag, whose change handler also writes OutputEnabled.
        /// </summary>
        void ZenbeLor.Mobius.Services.IMobiusService.Play()
        {
            mainWin.enableOutputCheckBox.Checked = false;
            mainLogic.RequestStepFwd();
        }

        void ZenbeLor.Mobius.Services.IMobiusService.Record()
        {
            // Sets the record flag on the live window, then steps forward the same way as Play.
            mainWin.enableOutputCheckBox.Checked = true;
            mainLogic.RequestStepFwd();
        }

        /// <summary>
        /// Pause, Stop and the trace, storage, head and calibration members pass straight to
        /// MainLogic, without the button handling the toolbar does.
        /// </summary>
        void ZenbeLor.Mobius.Services.IMobiusService.Pause()
        {
            mainLogic.RequestPause();
        }

        void ZenbeLor.Mobius.Services.IMobiusService.Stop()
        {
            mainLogic.RequestStop();
        }

        void ZenbeLor.Mobius.Services.IMobiusService.SetNumTraces(int nTraces)
        {
            mainLogic.SetNumTraces(nTraces);
        }

        void ZenbeLor.Mobius.Services.IMobiusService.SetTraceDuration(int traceDuration_hours, int traceDuration_mins, double traceDuration_secs)
        {
            mainLogic.SetTraceDuration(traceDuration_hours, traceDuration_mins, traceDuration_secs);
        }
        void ZenbeLor.Mobius.Services.IMobiusService.SetTraceInterval(int traceInterval_hours, int traceInterval_mins, double traceInterval_secs)
        {
            mainLogic.SetTraceInterval(traceInterval_hours, traceInterval_mins, traceInterval_secs);
        }
        void ZenbeLor.Mobius.Services.IMobiusService.SetEnableStorage(bool storageOn)
        {
            mainLogic.SetEnableStorage(storageOn);
        }

        void ZenbeLor.Mobius.Services.IMobiusService.Calibrate(int head)
        {
            mainLogic.Calibrate(head);
        }

        /// <summary>
        /// Reports -1 until OpenHost has opened the service.
        /// </summary>
        int ZenbeLor.Mobius.Services.IMobiusService.GetPortNumber()
        {
            return portNum;
        }

        int ZenbeLor.Mobius.Services.IMobiusService.GetHead()
        {
            return headNum;
        }
        /// <summary>
        /// Declares the user32 function that brings a window to the foreground; true asks for
        /// Alt+Tab style switching.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SwitchToThisWindow(int hWnd, bool fAltTab);
        void ZenbeLor.Mobius.Services.IMobiusService.SwitchToThisWindow()
        {
            // Brings the live window forward, then flushes layout edits and syncs the current tab
            // as a toolbar hover would. A short sleep follows before returning to the caller.
            try
            {
                SwitchToThisWindow(mainWin.Handle.ToInt32(), true);
            }
            catch (TypeLoadException)
            {
                // No user32 call outside Windows (DllNotFound or EntryPointNotFound): the window
                // activates itself on its own thread.
                mainWin.Invoke(new MethodInvoker(mainWin.Activate));
            }
            mainWin.toolStrip1_MouseEnter(mainWin, null);
            Thread.Sleep(10);
        }

        void ZenbeLor.Mobius.Services.IMobiusService.SaveChanges()
        {
            // Saves through the live window's handler: in place when a file exists, otherwise
            // through the Save As dialog.
            mainWin.saveToolStripMenuItem_Click(this, null);
        }

        void ZenbeLor.Mobius.Services.IMobiusService.SetHeadSwitchDelay(int head)
        {
            mainLogic.SetHeadSwitchDelay(head);
        }

        void ZenbeLor.Mobius.Services.IMobiusService.AcquireNextTrace(int head)
        {
            // The head number goes to MainLogic's SelectHead, which selects the head for the next
            // acquisition.
            mainLogic.SelectHead(head);
        }

        #endregion
    }
}
