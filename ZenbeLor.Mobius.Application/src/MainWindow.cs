/*
 * Turns menu and toolbar commands into calls on a shared MainLogic engine and keeps the buttons,
 * status text and title bar in step with the engine's state. Run, pause, step and stop commands
 * first disable the execution buttons and then send a request. The engine answers with started,
 * paused, stepped or stopped events, which may arrive on another thread, so each handler moves
 * onto the UI thread with Invoke before it re-enables buttons. Node panels live in a
 * TabbedLayoutContainer that wraps the tab control; its create, move, resize and settings events
 * write layout into the protocol's nodes and set a dirty flag that drives the Save items and the
 * unsaved-changes prompts. Pending panel edits are flushed into the protocol before any save, run,
 * step or close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Nodes.Gui;
using System.IO;
using System.Diagnostics;

namespace ZenbeLor.Mobius.Application
{
    /// <summary>
    /// Most handlers follow one pattern: change the protocol or its settings through mainLogic, set
    /// protocolIsDirty when the saved file would differ, then call the Update methods so that
    /// enabled and visible states are worked out again from the current state.
    /// </summary>
    public class MainWindow : Form
    {
        /// <summary>
        /// Used both in the title bar and in the version string that UpdateMobiusVersionInProtocol
        /// writes into a loaded workflow's settings.
        /// </summary>
        public const string ProductNameString = "Mobius";

        /// <summary>
        /// InitializeComponent never assigns this container, so it stays null and the guard in
        /// Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonStop;
        private System.Windows.Forms.ToolStripButton toolStripButtonStart;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem executionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem libraryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem userGuideToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonPause;
        private System.Windows.Forms.ToolStripButton toolStripButtonStepFwd;
        private System.Windows.Forms.ToolStripButton toolStripButtonStepBack;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.ToolStripMenuItem layoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addTabToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteTabToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renameTabToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem blankToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromTemplatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activationToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonStartWithOutput;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel OutputStatusLabel;
        private System.Windows.Forms.ToolStripLabel OutputStripLabel;
        private System.Windows.Forms.ToolStripDropDownButton PhaseTerminatorsToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem deleteLastTerminatorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteAllTerminatorsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addPhaseTerminatorToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripDropDownButton WorkingDirectoryToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem cloneAllWorkflowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripMenuItem changeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem chartColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton GoOfflineToolStripButton;
        private System.Windows.Forms.ToolStripMenuItem playToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stepBackToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stepForwardToolStripMenuItem;

        /// <summary>
        /// Engine that holds the protocol, node library, copy protection and execution; set once in
        /// the constructor, while handlers read mainLogic.Protocol at the moment of use rather than
        /// caching it.
        /// </summary>
        private MainLogic mainLogic;
        /// <summary>
        /// Wraps tabControl1 and holds the node panels; created in the constructor right after
        /// InitializeComponent because it needs the tab control to exist.
        /// </summary>
        private TabbedLayoutContainer tabbedLayoutContainer;
        /// <summary>
        /// Full path of the open workflow file, or null when none is open or the workflow came from
        /// a template; null sends Save to Save As, keeps a file name out of the title bar and makes
        /// cloning return at once.
        /// </summary>
        private string currentProtocolFilename;
        /// <summary>
        /// The editor window, or null when it is closed; ProtocolEditorForm_FormClosed disposes it
        /// and sets this back to null, so every use checks for null first.
        /// </summary>
        private ProtocolEditorMainForm protocolEditorForm;
        /// <summary>
        /// True when the workflow in memory differs from the saved file; set by the layout,
        /// settings, tab and protocol-change handlers, cleared only after a load, a save or a new
        /// blank workflow, and read by UpdateSaveMenuItems and WarnIfProtocolDirty.
        /// </summary>
        private bool protocolIsDirty;
        /// <summary>
        /// Never added to any control and kept hidden, so it only records whether the current run
        /// writes output; its CheckedChanged copies the value into settings.OutputEnabled, and the
        /// start, pause and warning-label code read it.
        /// </summary>
        private CheckBox enableOutputCheckBox;
        /// <summary>
        /// Cleared while a run is active so the clone command returns at once; set again when the
        /// engine reports a stop.
        /// </summary>
        private bool cloneExperimentEnabled = true;
        // The following holdes the file path from the last navigation
        // where a workflow was loaded or saved.
        private string persistentOpenPath;
        /// <summary>
        /// Hosted on the toolbar by the constructor but kept hidden; its ValueChanged copies the
        /// value into settings.OutputVersion.
        /// </summary>
        private NumericUpDown versionSpinner;

        /// <summary>
        /// Standard designer dispose pattern: components are released only on an explicit dispose,
        /// and the base form's Dispose always runs.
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
        /// Designer-built menus, toolbar and status bar. Close, Save, Save As and Edit start
        /// disabled and the Execution and Library menus start hidden, so the constructor and the
        /// Update methods decide what becomes usable. The Stop toolbar button is wired to
        /// stopToolStripMenuItem_Click, while the hidden Execution menu items are wired to the
        /// separate handlers at the end of the class.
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
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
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
            // 
            // fileToolStripMenuItem
            // 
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
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(64, 20);
            this.fileToolStripMenuItem.Text = "Workflow";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.blankToolStripMenuItem,
            this.fromTemplatesToolStripMenuItem});
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N;
            this.newToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.newToolStripMenuItem.Text = "New";
            // 
            // blankToolStripMenuItem
            // 
            this.blankToolStripMenuItem.Name = "blankToolStripMenuItem";
            this.blankToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.blankToolStripMenuItem.Text = "Blank";
            this.blankToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // fromTemplatesToolStripMenuItem
            // 
            this.fromTemplatesToolStripMenuItem.Name = "fromTemplatesToolStripMenuItem";
            this.fromTemplatesToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.fromTemplatesToolStripMenuItem.Text = "From Template ...";
            this.fromTemplatesToolStripMenuItem.Click += new System.EventHandler(this.fromTemplatesToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
            this.openToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.openToolStripMenuItem.Text = "Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Enabled = false;
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Enabled = false;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Enabled = false;
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A;
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.saveAsToolStripMenuItem.Text = "Save As...";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(172, 6);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Enabled = false;
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F12;
            this.editToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.editToolStripMenuItem.Text = "Edit";
            this.editToolStripMenuItem.Click += new System.EventHandler(this.OpenTheZenbeLorMobiusApplicationEditorToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(172, 6);
            this.toolStripSeparator1.Visible = false;
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.settingsToolStripMenuItem.Text = "Settings...";
            this.settingsToolStripMenuItem.Visible = false;
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(172, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X;
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // layoutToolStripMenuItem
            // 
            this.layoutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addTabToolStripMenuItem,
            this.deleteTabToolStripMenuItem,
            this.renameTabToolStripMenuItem,
            this.deleteAllToolStripMenuItem,
            this.toolStripSeparator8,
            this.chartColorToolStripMenuItem});
            this.layoutToolStripMenuItem.Name = "layoutToolStripMenuItem";
            this.layoutToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.layoutToolStripMenuItem.Text = "Layout";
            // 
            // addTabToolStripMenuItem
            // 
            this.addTabToolStripMenuItem.Name = "addTabToolStripMenuItem";
            this.addTabToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.addTabToolStripMenuItem.Text = "Add Tab";
            this.addTabToolStripMenuItem.Click += new System.EventHandler(this.addTabToolStripMenuItem_Click);
            // 
            // deleteTabToolStripMenuItem
            // 
            this.deleteTabToolStripMenuItem.Name = "deleteTabToolStripMenuItem";
            this.deleteTabToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.deleteTabToolStripMenuItem.Text = "Delete Tab";
            this.deleteTabToolStripMenuItem.Click += new System.EventHandler(this.deleteTabToolStripMenuItem_Click);
            // 
            // renameTabToolStripMenuItem
            // 
            this.renameTabToolStripMenuItem.Name = "renameTabToolStripMenuItem";
            this.renameTabToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.renameTabToolStripMenuItem.Text = "Rename Tab";
            this.renameTabToolStripMenuItem.Click += new System.EventHandler(this.renameTabToolStripMenuItem_Click);
            // 
            // deleteAllToolStripMenuItem
            // 
            this.deleteAllToolStripMenuItem.Name = "deleteAllToolStripMenuItem";
            this.deleteAllToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.deleteAllToolStripMenuItem.Text = "Delete All Tabs";
            this.deleteAllToolStripMenuItem.Visible = false;
            this.deleteAllToolStripMenuItem.Click += new System.EventHandler(this.deleteAllToolStripMenuItem_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(216, 6);
            // 
            // chartColorToolStripMenuItem
            // 
            this.chartColorToolStripMenuItem.Name = "chartColorToolStripMenuItem";
            this.chartColorToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.chartColorToolStripMenuItem.Text = "Charts Background Color ...";
            this.chartColorToolStripMenuItem.Click += new System.EventHandler(this.chartColorToolStripMenuItem_Click);
            // 
            // executionToolStripMenuItem
            // 
            this.executionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stopToolStripMenuItem,
            this.playToolStripMenuItem,
            this.recordToolStripMenuItem,
            this.pauseToolStripMenuItem,
            this.stepBackToolStripMenuItem,
            this.stepForwardToolStripMenuItem});
            this.executionToolStripMenuItem.Name = "executionToolStripMenuItem";
            this.executionToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.executionToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
            this.executionToolStripMenuItem.Text = "Execution";
            this.executionToolStripMenuItem.Visible = false;
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.stopToolStripMenuItem.Text = "Stop";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click_1);
            // 
            // playToolStripMenuItem
            // 
            this.playToolStripMenuItem.Name = "playToolStripMenuItem";
            this.playToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.playToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.playToolStripMenuItem.Text = "Play";
            this.playToolStripMenuItem.Click += new System.EventHandler(this.playToolStripMenuItem_Click);
            // 
            // recordToolStripMenuItem
            // 
            this.recordToolStripMenuItem.Name = "recordToolStripMenuItem";
            this.recordToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.recordToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.recordToolStripMenuItem.Text = "Record";
            this.recordToolStripMenuItem.Click += new System.EventHandler(this.recordToolStripMenuItem_Click);
            // 
            // pauseToolStripMenuItem
            // 
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.pauseToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.pauseToolStripMenuItem.Text = "Pause";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
            // 
            // stepBackToolStripMenuItem
            // 
            this.stepBackToolStripMenuItem.Name = "stepBackToolStripMenuItem";
            this.stepBackToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.stepBackToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.stepBackToolStripMenuItem.Text = "Step Back";
            this.stepBackToolStripMenuItem.Click += new System.EventHandler(this.stepBackToolStripMenuItem_Click);
            // 
            // stepForwardToolStripMenuItem
            // 
            this.stepForwardToolStripMenuItem.Name = "stepForwardToolStripMenuItem";
            this.stepForwardToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.stepForwardToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
            this.stepForwardToolStripMenuItem.Text = "Step Forward";
            this.stepForwardToolStripMenuItem.Click += new System.EventHandler(this.stepForwardToolStripMenuItem_Click);
            // 
            // libraryToolStripMenuItem
            // 
            this.libraryToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadToolStripMenuItem});
            this.libraryToolStripMenuItem.Name = "libraryToolStripMenuItem";
            this.libraryToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L;
            this.libraryToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.libraryToolStripMenuItem.Text = "Library";
            this.libraryToolStripMenuItem.Visible = false;
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Enabled = false;
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L;
            this.loadToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
            this.loadToolStripMenuItem.Text = "Load";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.userGuideToolStripMenuItem,
            this.activationToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // userGuideToolStripMenuItem
            // 
            this.userGuideToolStripMenuItem.Name = "userGuideToolStripMenuItem";
            this.userGuideToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.userGuideToolStripMenuItem.Text = "User Guide...";
            this.userGuideToolStripMenuItem.Click += new System.EventHandler(this.userGuideToolStripMenuItem_Click);
            // 
            // activationToolStripMenuItem
            // 
            this.activationToolStripMenuItem.Name = "activationToolStripMenuItem";
            this.activationToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.activationToolStripMenuItem.Text = "Activation...";
            this.activationToolStripMenuItem.Click += new System.EventHandler(this.activationToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.aboutToolStripMenuItem.Text = "About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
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
            // 
            // toolStripButtonStop
            // 
            this.toolStripButtonStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStop.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStop.Image")));
            this.toolStripButtonStop.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStop.Name = "toolStripButtonStop";
            this.toolStripButtonStop.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStop.Text = "Stop and Reset";
            this.toolStripButtonStop.ToolTipText = "Stop and Reset";
            this.toolStripButtonStop.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // toolStripButtonStart
            // 
            this.toolStripButtonStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStart.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStart.Image")));
            this.toolStripButtonStart.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStart.Name = "toolStripButtonStart";
            this.toolStripButtonStart.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStart.Text = "Play";
            this.toolStripButtonStart.Click += new System.EventHandler(this.runToolStripMenuItem_Click);
            // 
            // toolStripButtonStartWithOutput
            // 
            this.toolStripButtonStartWithOutput.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStartWithOutput.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStartWithOutput.Image")));
            this.toolStripButtonStartWithOutput.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStartWithOutput.Name = "toolStripButtonStartWithOutput";
            this.toolStripButtonStartWithOutput.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStartWithOutput.Text = "Play and Record";
            this.toolStripButtonStartWithOutput.Click += new System.EventHandler(this.toolStripButtonStartWithOutput_Click);
            // 
            // toolStripButtonPause
            // 
            this.toolStripButtonPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPause.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPause.Image")));
            this.toolStripButtonPause.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonPause.Name = "toolStripButtonPause";
            this.toolStripButtonPause.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPause.Text = "Pause";
            this.toolStripButtonPause.Click += new System.EventHandler(this.toolStripButtonPause_Click);
            // 
            // toolStripButtonStepBack
            // 
            this.toolStripButtonStepBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStepBack.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStepBack.Image")));
            this.toolStripButtonStepBack.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStepBack.Name = "toolStripButtonStepBack";
            this.toolStripButtonStepBack.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStepBack.Text = "Step Back";
            this.toolStripButtonStepBack.Click += new System.EventHandler(this.toolStripButtonStepBack_Click);
            // 
            // toolStripButtonStepFwd
            // 
            this.toolStripButtonStepFwd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStepFwd.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStepFwd.Image")));
            this.toolStripButtonStepFwd.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonStepFwd.Name = "toolStripButtonStepFwd";
            this.toolStripButtonStepFwd.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStepFwd.Text = "Step Forward";
            this.toolStripButtonStepFwd.Click += new System.EventHandler(this.toolStripButtonStepFwd_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // OutputStatusLabel
            // 
            this.OutputStatusLabel.Name = "OutputStatusLabel";
            this.OutputStatusLabel.Size = new System.Drawing.Size(0, 22);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // WorkingDirectoryToolStripDropDownButton
            // 
            this.WorkingDirectoryToolStripDropDownButton.BackColor = System.Drawing.SystemColors.ControlLight;
            this.WorkingDirectoryToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.WorkingDirectoryToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem1,
            this.changeToolStripMenuItem,
            this.cloneAllWorkflowsToolStripMenuItem});
            this.WorkingDirectoryToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("WorkingDirectoryToolStripDropDownButton.Image")));
            this.WorkingDirectoryToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.WorkingDirectoryToolStripDropDownButton.Name = "WorkingDirectoryToolStripDropDownButton";
            this.WorkingDirectoryToolStripDropDownButton.Size = new System.Drawing.Size(106, 22);
            this.WorkingDirectoryToolStripDropDownButton.Text = "Working Directory";
            // 
            // openToolStripMenuItem1
            // 
            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            this.openToolStripMenuItem1.Size = new System.Drawing.Size(178, 22);
            this.openToolStripMenuItem1.Text = "Show ...";
            this.openToolStripMenuItem1.Click += new System.EventHandler(this.BaseDirToolStripButton_Click);
            // 
            // changeToolStripMenuItem
            // 
            this.changeToolStripMenuItem.Name = "changeToolStripMenuItem";
            this.changeToolStripMenuItem.Size = new System.Drawing.Size(178, 22);
            this.changeToolStripMenuItem.Text = "Change ...";
            this.changeToolStripMenuItem.Click += new System.EventHandler(this.changeToolStripMenuItem_Click);
            // 
            // cloneAllWorkflowsToolStripMenuItem
            // 
            this.cloneAllWorkflowsToolStripMenuItem.Name = "cloneAllWorkflowsToolStripMenuItem";
            this.cloneAllWorkflowsToolStripMenuItem.Size = new System.Drawing.Size(178, 22);
            this.cloneAllWorkflowsToolStripMenuItem.Text = "Clone workflows ...";
            this.cloneAllWorkflowsToolStripMenuItem.Click += new System.EventHandler(this.cloneAllWorkflowsToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 25);
            // 
            // PhaseTerminatorsToolStripDropDownButton
            // 
            this.PhaseTerminatorsToolStripDropDownButton.BackColor = System.Drawing.SystemColors.ControlLight;
            this.PhaseTerminatorsToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.PhaseTerminatorsToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addPhaseTerminatorToolStripMenuItem,
            this.deleteLastTerminatorToolStripMenuItem,
            this.deleteAllTerminatorsToolStripMenuItem});
            this.PhaseTerminatorsToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("PhaseTerminatorsToolStripDropDownButton.Image")));
            this.PhaseTerminatorsToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.PhaseTerminatorsToolStripDropDownButton.Name = "PhaseTerminatorsToolStripDropDownButton";
            this.PhaseTerminatorsToolStripDropDownButton.Size = new System.Drawing.Size(78, 22);
            this.PhaseTerminatorsToolStripDropDownButton.Text = "Annotations";
            this.PhaseTerminatorsToolStripDropDownButton.ToolTipText = "Annotations marking the start of each experimental phase";
            // 
            // addPhaseTerminatorToolStripMenuItem
            // 
            this.addPhaseTerminatorToolStripMenuItem.Name = "addPhaseTerminatorToolStripMenuItem";
            this.addPhaseTerminatorToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.addPhaseTerminatorToolStripMenuItem.Text = "Add New Phase ...";
            this.addPhaseTerminatorToolStripMenuItem.Click += new System.EventHandler(this.AnnotateStripButton_Click);
            // 
            // deleteLastTerminatorToolStripMenuItem
            // 
            this.deleteLastTerminatorToolStripMenuItem.Name = "deleteLastTerminatorToolStripMenuItem";
            this.deleteLastTerminatorToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.deleteLastTerminatorToolStripMenuItem.Text = "Delete Last Phase";
            this.deleteLastTerminatorToolStripMenuItem.Click += new System.EventHandler(this.deleteLastTerminatorToolStripMenuItem_Click);
            // 
            // deleteAllTerminatorsToolStripMenuItem
            // 
            this.deleteAllTerminatorsToolStripMenuItem.Name = "deleteAllTerminatorsToolStripMenuItem";
            this.deleteAllTerminatorsToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.deleteAllTerminatorsToolStripMenuItem.Text = "Delete All Phases";
            this.deleteAllTerminatorsToolStripMenuItem.Click += new System.EventHandler(this.deleteAllTerminatorsToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // OutputStripLabel
            // 
            this.OutputStripLabel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.OutputStripLabel.Name = "OutputStripLabel";
            this.OutputStripLabel.Size = new System.Drawing.Size(57, 22);
            this.OutputStripLabel.Text = "Analysis #";
            this.OutputStripLabel.ToolTipText = "Version number appended to current anlaysis outupt file names";
            this.OutputStripLabel.Visible = false;
            // 
            // GoOfflineToolStripButton
            // 
            this.GoOfflineToolStripButton.BackColor = System.Drawing.SystemColors.ControlLight;
            this.GoOfflineToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.GoOfflineToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("GoOfflineToolStripButton.Image")));
            this.GoOfflineToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.GoOfflineToolStripButton.Name = "GoOfflineToolStripButton";
            this.GoOfflineToolStripButton.Size = new System.Drawing.Size(59, 22);
            this.GoOfflineToolStripButton.Text = "Go Offline";
            this.GoOfflineToolStripButton.Visible = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel3});
            this.statusStrip1.Location = new System.Drawing.Point(0, 926);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1257, 22);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(1242, 17);
            this.toolStripStatusLabel3.Spring = true;
            this.toolStripStatusLabel3.Text = "toolStripStatusLabel3";
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 49);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1257, 877);
            this.tabControl1.TabIndex = 6;
            this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);
            // 
            // MainWindow
            // 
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
        /// Startup order matters. UpdateOutputWarningLabel(false) runs before enableOutputCheckBox
        /// is created, and this works only because its not-running branch returns without reading
        /// the checkbox. Passing true there, or moving that call, would dereference a null
        /// checkbox.
        /// </summary>
        public MainWindow(MainLogic mainLogic)
        {
            this.mainLogic = mainLogic;

            InitializeComponent();

            UpdateOutputWarningLabel(false);
            UpdateAnnotateButton(false);


            // Setting Checked to false raises no CheckedChanged, because the value is already the
            // default and the handler is attached only further down.
            enableOutputCheckBox = new CheckBox();
            enableOutputCheckBox.Checked = false;
            enableOutputCheckBox.Text = "Enable output";
            enableOutputCheckBox.Visible = false;
            enableOutputCheckBox.Enabled = false;

            // With a Minimum of 1, a loaded OutputVersion below 1 or above the default Maximum of
            // 100 makes the assignment in OpenProtocolFile throw ArgumentOutOfRangeException.
            // ReadOnly blocks typing only, so the arrow buttons still change the value.
            versionSpinner = new NumericUpDown();
            versionSpinner.Minimum = 1;
            versionSpinner.ReadOnly = true;
            versionSpinner.BackColor = System.Drawing.Color.White;

            // Inserting at Items.Count appends the host after every designer item, so the spinner
            // sits at the far right of the toolbar.
            ToolStripControlHost spinner_host = new ToolStripControlHost(versionSpinner);
            toolStrip1.Items.Insert(toolStrip1.Items.Count, (ToolStripItem)spinner_host);
            // The output-related toolbar items stay hidden until a workflow is opened or saved,
            // when OpenProtocolFile and Save As make the two drop-downs visible; the spinner and
            // its label are never made visible in this class.
            OutputStripLabel.Visible = false;
            versionSpinner.Visible = false;
            WorkingDirectoryToolStripDropDownButton.Visible = false;
            PhaseTerminatorsToolStripDropDownButton.Visible = false;
            // The handlers are attached only after the initial values are set, so building the
            // window does not mark the workflow dirty.
            versionSpinner.ValueChanged += new EventHandler(versionSpinner_ValueChanged);
            enableOutputCheckBox.CheckedChanged += new EventHandler(enableOutputCheckBox_CheckedChanged);

            // tabControl1 is defind by initializeComponent()
            tabbedLayoutContainer = new TabbedLayoutContainer(tabControl1);
            // Gives the engine the container it places node panels into; the container events
            // subscribed below feed layout back into the protocol's nodes.
            mainLogic.UiContainer = tabbedLayoutContainer;
            mainLogic.ProtocolChanged += new EventHandler(MainLogic_ProtocolChanged);

            tabbedLayoutContainer.NodeGuiCreated += new PanelLayoutContainer.NodeGuiCreatedHandler(TabbedLayoutContainer_NodeGuiCreated);
            tabbedLayoutContainer.NodeGuiLocationChanged += new PanelLayoutContainer.NodeGuiLocationChangedHandler(TabbedLayoutContainer_NodeGuiLocationChanged);
            tabbedLayoutContainer.NodeGuiSizeChanged += new PanelLayoutContainer.NodeGuiSizeChangedHandler(TabbedLayoutContainer_NodeGuiSizeChanged);
            tabbedLayoutContainer.SettingsChanged += new EventHandler(TabbedLayoutContainer_SettingsChanged);
            tabbedLayoutContainer.NewCommand += new BaseNodeGui.NodeGuiCommandHandler(TabbedLayoutContainer_NewCommand);

            // Locks the settings object, as the other settings reads and writes in this window do,
            // before copying the base directory into the tooltip.
            lock(mainLogic.Protocol.settings)
            {
                WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;
            }

            // Engine lifecycle events. They may fire off the UI thread, which is why each paired
            // method below re-enters through Invoke before it touches controls.
            mainLogic.NodeLogicStopped += new MainLogic.OneStringEventHandler(MainLogic_Stopped);
            mainLogic.NodeLogicPaused += new EventHandler(MainLogic_Paused);
            mainLogic.NodeLogicStarted += new EventHandler(MainLogic_Started);
            mainLogic.NodeLogicSteppedFwd += new EventHandler(MainLogic_SteppedFwd);
            mainLogic.NodeLogicSteppedBack += new EventHandler(MainLogic_SteppedBack);


            // First pass over the button visibility, status text, title and editor availability
            // for the protocol the engine starts with; passing false keeps Edit disabled until the
            // protocol has nodes.
            UpdateExecButtons_protocolChanged();
            UpdateStatusBar();
            UpdateTitleBar();
            UpdateEditorEnabledState(false);
        }

        /// <summary>
        /// Copies the spinner into settings.OutputVersion under the lock, then reuses the
        /// settings-changed handler only to set the dirty flag and refresh the Save items. It also
        /// fires when OpenProtocolFile assigns a different value, which is why that method clears
        /// the dirty flag afterwards.
        /// </summary>
        void versionSpinner_ValueChanged(object sender, EventArgs e)
        {
            PDebug.Tag(this, "The spinner value is: "+this.versionSpinner.Value);
            lock (mainLogic.Protocol.settings)
            {
                mainLogic.Protocol.settings.OutputVersion = (int)this.versionSpinner.Value;
            }
            TabbedLayoutContainer_SettingsChanged(null, null);
        }

        /// <summary>
        /// Same pattern as the spinner: the run commands set Checked, and this handler copies it
        /// into settings.OutputEnabled and marks the workflow dirty. For example, pressing Play and
        /// Record while the box is unchecked sets OutputEnabled to true, so a later pause
        /// re-enables only the Play and Record button.
        /// </summary>
        void enableOutputCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (mainLogic.Protocol.settings)
            {
                mainLogic.Protocol.settings.OutputEnabled = enableOutputCheckBox.Checked;
            }
            TabbedLayoutContainer_SettingsChanged(null, null);
        }

        /// <summary>
        /// Editor availability depends on a valid key for "editor". With a key, Edit is enabled for
        /// any protocol when allowZeroLengthProtocol is true (as after New and Open, so an empty
        /// workflow can be edited) and otherwise only when the protocol has nodes. Without a key,
        /// Edit and New Blank are disabled and the whole Layout menu is hidden.
        /// </summary>
        void UpdateEditorEnabledState(bool allowZeroLengthProtocol)
        {
            bool validRegistrationKey = mainLogic.CopyProtection.HasValidKey("editor") ;
            if (validRegistrationKey)
            {
                if (allowZeroLengthProtocol)
                {
                    editToolStripMenuItem.Enabled = true;
                }
                else
                {
                    editToolStripMenuItem.Enabled = (mainLogic.Protocol.Length != 0);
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
        /// Last folder used to open or save a workflow. The open and save dialogs start there and
        /// fall back to the desktop when it is empty; WritePersistentPathToRegistry stores it.
        /// </summary>
        public string PersistentOpenPath
        {
            get { return persistentOpenPath; }
            set { persistentOpenPath = value; }
        }

        /// <summary>
        /// Entry point for the engine's stop event: a null message means a normal stop, and any
        /// other string is shown as an error.
        /// </summary>
        void MainLogic_Stopped(string message)
        {
            PDebug.Tag(this, "Stopped event handled");
            MainLogicStopped(message);
        }

        /// <summary>
        /// Needed because MethodInvoker takes no arguments, and the stop path must carry its
        /// message across Invoke.
        /// </summary>
        delegate void OneStringMethodInvoker(string message);

        /// <summary>
        /// Restores the idle UI after a run. Called off the UI thread, it re-invokes itself
        /// synchronously through Invoke and returns, so the rest always runs on the UI thread.
        /// ExecuteStartButton and the step-forward command also call it directly when a request
        /// returns an error string.
        /// </summary>
        void MainLogicStopped(string message)
        {
            if (InvokeRequired)
            {
                OneStringMethodInvoker e = new OneStringMethodInvoker(MainLogicStopped);
                Invoke(e, new object[] { message });
                return;
            }

            if (message != null)
            {
                // The box is modal and shown before anything is re-enabled, so the controls come
                // back only after the user dismisses the error.
                MessageBox.Show(this, message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Node panels were disabled when the run began; editing through them becomes possible
            // again only here.
            tabbedLayoutContainer.EnableNodeGuis();

            // Passing false means Edit returns only when a key is valid and the protocol has
            // nodes.
            UpdateEditorEnabledState(false);
            layoutToolStripMenuItem.Enabled = true;
            newToolStripMenuItem.Enabled = true;
            openToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = true;
            loadToolStripMenuItem.Enabled = true;
            settingsToolStripMenuItem.Enabled = true;
            activationToolStripMenuItem.Enabled = true;
            UpdateToolBarItems_stopped();

            UpdateStatusBar();
            UpdateOutputWarningLabel(false);
        }

        /// <summary>
        /// Darkens the toolbar as the sign of an active run and blocks cloning;
        /// UpdateToolBarItems_stopped reverses both.
        /// </summary>
        void UpdateToolBarItems_started()
        {
            UpdateExecButtons_started();

            toolStrip1.BackColor = Magic.ColorControlDarker;

            cloneExperimentEnabled = false;
        }

        void UpdateToolBarItems_stopped()
        {
            UpdateExecButtons_stopped();

            toolStrip1.BackColor = SystemColors.Control;

            cloneExperimentEnabled = true;
        }

        /// <summary>
        /// Subscribed only by the exit command and by the closing path after an abort request, so
        /// the application quits once the engine reports that it has exited.
        /// </summary>
        void MainLogic_Exited(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Exited event handled");
            System.Windows.Forms.Application.Exit();
        }

        void MainLogic_Paused(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Paused event handled");
            MainLogicPaused();
        }

        /// <summary>
        /// Shared by the pause, step-forward and step-back events. The order is required:
        /// UpdateExecButtons_paused first enables buttons from the replay position, and only then
        /// are both step buttons forced off while recording, so stepping is not offered during a
        /// paused recorded run.
        /// </summary>
        void MainLogicPaused()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(MainLogicPaused));
                return;
            }
            UpdateExecButtons_paused();
            UpdateStatusBar();
            UpdateOutputWarningLabel(true);

            if (enableOutputCheckBox.Checked)
            {
                toolStripButtonStepBack.Enabled = false;
                toolStripButtonStepFwd.Enabled = false;
            }

            UpdateAnnotateButton(true);
        }

        /// <summary>
        /// Sets Enabled only for true; a false argument does nothing, so the drop-down's
        /// availability also depends on the Visible changes made in the open, save and close paths.
        /// </summary>
        private void UpdateAnnotateButton(bool enabled)
        {
            if (enabled)
            {
                PhaseTerminatorsToolStripDropDownButton.Enabled = true;
            }
        }

        /// <summary>
        /// Status label at the bottom right: blank when not running, a plain recording notice when
        /// the hidden checkbox is checked, and a bold yellow warning when running without
        /// recording. The font size is copied from the toolbar's OutputStatusLabel, and each call
        /// creates a new Font.
        /// </summary>
        void UpdateOutputWarningLabel(bool running)
        {
            if (!running)
            {
                toolStripStatusLabel3.Text = "                ";
                toolStripStatusLabel3.Font = new Font("Tahoma", OutputStatusLabel.Font.Size, FontStyle.Regular);
                toolStripStatusLabel3.BackColor = SystemColors.Control;
                return;
            }

            if (enableOutputCheckBox.Checked)
            {
                toolStripStatusLabel3.Text = "Recording Data to Disk";
                toolStripStatusLabel3.Font = new Font("Tahoma", OutputStatusLabel.Font.Size, FontStyle.Regular);
                toolStripStatusLabel3.BackColor = Magic.ColorControlDarker;
            }
            else
            {
                toolStripStatusLabel3.Text = "Not Recording Data to Disk!";
                toolStripStatusLabel3.Font = new Font("Tahoma", OutputStatusLabel.Font.Size, FontStyle.Bold);
                toolStripStatusLabel3.BackColor = Color.Yellow;
            }
        }

        /// <summary>
        /// Greys out every execution button between a request and the engine's answer, so a second
        /// click cannot send another request; the started, paused and stopped paths re-enable the
        /// right subset. Moves onto the UI thread through Invoke when needed.
        /// </summary>
        void DisableExecButtons()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(DisableExecButtons));
                return;
            }
            toolStripButtonStop.Enabled = false;
            toolStripButtonPause.Enabled = false;
            toolStripButtonStart.Enabled = false;
            toolStripButtonStartWithOutput.Enabled = false;
            toolStripButtonStepFwd.Enabled = false;
            toolStripButtonStepBack.Enabled = false;
        }

        /// <summary>
        /// Running state: only Stop and Pause can be used.
        /// </summary>
        void UpdateExecButtons_started()
        {
            toolStripButtonStop.Enabled = true;
            toolStripButtonStart.Enabled = false;
            toolStripButtonStartWithOutput.Enabled = false;
            toolStripButtonPause.Enabled = true;
            toolStripButtonStepFwd.Enabled = false;
            toolStripButtonStepBack.Enabled = false;
        }
        /// <summary>
        /// Idle state after a stop: Play, Play and Record and Step Forward are enabled, Stop and
        /// Pause disabled. Step Back is shown only when the producer can step, and its Enabled
        /// value is left as it was before this call.
        /// </summary>
        void UpdateExecButtons_stopped()
        {
            toolStripButtonStop.Enabled = false;
            toolStripButtonStart.Enabled = true;

            lock (mainLogic.Protocol.settings)
            {
                toolStripButtonStartWithOutput.Enabled = true;
            }
            toolStripButtonPause.Enabled = false;
            toolStripButtonStepFwd.Enabled = true;
           
            if (mainLogic.Protocol.HasSteppableProducer)
            {
                toolStripButtonStepBack.Visible = true;
            }
            else
            {
                toolStripButtonStepBack.Visible = false;
            }
        }
        /// <summary>
        /// Recomputes visibility and enabling after the protocol's structure changes. With no
        /// producer every execution button is hidden, a producer shows Play, Record, Stop and
        /// Pause, and a steppable producer also shows the step buttons. Enabling needs at least one
        /// node and no unsatisfied nodes, and Step Back is also disabled at the start of replay.
        /// Example: three satisfied nodes with a steppable producer at the start of replay leave
        /// Play, Record and Step Forward enabled and Step Back visible but disabled; Stop and Pause
        /// always end up disabled here.
        /// </summary>
        void UpdateExecButtons_protocolChanged()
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
            if (!mainLogic.Protocol.HasUnsatisfiedNodes && mainLogic.Protocol.Length > 0)
            {

                toolStripButtonStart.Enabled = true;
                toolStripButtonStepFwd.Enabled = true;
                toolStripButtonStepBack.Enabled = true;
                toolStripButtonStartWithOutput.Enabled = true;
                if (mainLogic.Protocol.HasProducerAtStartOfReplay)
                {
                    toolStripButtonStepBack.Enabled = false;
                }
                else
                {
                    toolStripButtonStepBack.Enabled = true;
                }
            }
            else
            {
                toolStripButtonStart.Enabled = false;
                toolStripButtonStartWithOutput.Enabled = false;
                toolStripButtonStepFwd.Enabled = false;
                toolStripButtonStepBack.Enabled = false;
            }

            toolStripButtonStop.Enabled = false;
            toolStripButtonPause.Enabled = false;
        }

        /// <summary>
        /// Paused state, also reached after every step. Step Forward depends on not being at the
        /// end of replay and Step Back on not being at the start. Only the start button that
        /// matches settings.OutputEnabled is re-enabled, so resuming keeps the same recording mode;
        /// a recorded run offers only Play and Record.
        /// </summary>
        void UpdateExecButtons_paused()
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
            {
                toolStripButtonStepBack.Enabled = true;
            }
            else
            {
                toolStripButtonStepBack.Enabled = false;
            }
        }


        void MainLogic_Started(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Started event handled");
            MainLogicStarted();
        }

        /// <summary>
        /// Same Invoke pattern as MainLogicStopped: switches the toolbar to its running look, then
        /// refreshes the status text, which reads the engine's current execution state.
        /// </summary>
        void MainLogicStarted()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(MainLogicStarted));
                return;
            }
            UpdateToolBarItems_started();

            UpdateStatusBar();
        }

        /// <summary>
        /// A step ends in a paused state, so both step events reuse the pause handling, including
        /// turning off the step buttons while recording.
        /// </summary>
        void MainLogic_SteppedFwd(object sender, EventArgs e)
        {
            PDebug.Tag(this, "SteppedFwd event handled");
            MainLogicPaused();
        }

        void MainLogic_SteppedBack(object sender, EventArgs e)
        {
            PDebug.Tag(this, "SteppedBack event handled");
            MainLogicPaused();
        }


        /// <summary>
        /// Lets another thread trigger the Stop command: it moves to the UI thread and runs the
        /// same handler the Stop button uses.
        /// </summary>
        void StopButtonClick()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(StopButtonClick));
                return;
            }
            stopToolStripMenuItem_Click(this, null);
        }

        /// <summary>
        /// Checks run in priority order and the first match wins: no protocol, empty protocol,
        /// running, then runnable or not. A runnable paused workflow shows green "ready to
        /// continue", while a non-runnable workflow that is not running shows red. For a runnable
        /// protocol in a state other than Stopped, Done or Paused, the label keeps its previous
        /// text.
        /// </summary>
        public void UpdateStatusBar()
        {
            if (mainLogic.Protocol == null)
            {
                toolStripStatusLabel2.Text = "Create or load a workflow";
                toolStripStatusLabel2.BackColor = Color.Yellow;
                return;
            }

            if (mainLogic.Protocol.Length == 0)
            {
                toolStripStatusLabel2.Text = "Workflow is empty";
                toolStripStatusLabel2.BackColor = Color.Yellow;
                return;
            }

            if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Running)
            {
                toolStripStatusLabel2.Text = "Workflow Running ...";
                toolStripStatusLabel2.BackColor = Color.LimeGreen;
                return;
            }

            if (mainLogic.Protocol.IsRunnable)
            {
                if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Stopped ||
                    mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Done)
                {
                    toolStripStatusLabel2.Text = "Workflow stopped, ready to run";
                    toolStripStatusLabel2.BackColor = Color.LimeGreen;
                }
                if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Paused)
                {
                    toolStripStatusLabel2.Text = "Workflow Paused, ready to continue";
                    toolStripStatusLabel2.BackColor = Color.LimeGreen;
                }
            }
            else
            {
                toolStripStatusLabel2.Text = "Workflow cannot run (fix disconnected modules using the editor - press F12)";
                toolStripStatusLabel2.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Also called directly with null arguments by the spinner, checkbox, phase and
        /// chart-colour handlers, as the common way to mark the workflow dirty and refresh the Save
        /// items.
        /// </summary>
        void TabbedLayoutContainer_SettingsChanged(object sender, EventArgs e)
        {
            protocolIsDirty = true;
            PDebug.Tag(this, "Protocol made dirty by change in settings");
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Passes Select, Delete and CustomName commands from a node panel to the editor, turning
        /// the panel's hash key into the node's index in the protocol; with no editor open the
        /// command is dropped. Any other command type throws, so a new command type needs its own
        /// branch here.
        /// </summary>
        void TabbedLayoutContainer_NewCommand(object sender,
                                              NodeGuiCommandEventArgs e)
        {
            if (protocolEditorForm != null)
            {
                int localIndex = mainLogic.Protocol.IndexFromHashKey(e.HashKey);
                if (e.CommandType == NodeGuiCommandEventArgs.Type.Select)
                {
                    protocolEditorForm.SelectNode(localIndex);
                }
                else if (e.CommandType == NodeGuiCommandEventArgs.Type.Delete)
                {
                    protocolEditorForm.DeleteNode(localIndex);
                }
                else if (e.CommandType == NodeGuiCommandEventArgs.Type.CustomName)
                {
                    protocolEditorForm.CustomName(localIndex);
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid command");
                }
            }
        }

        /// <summary>
        /// Records where a newly created panel sits. An empty protocol returns early without
        /// marking the workflow dirty. An index of -1, meaning no node matched the hash, skips the
        /// layout write but still marks the workflow dirty and refreshes the buttons.
        /// </summary>
        void TabbedLayoutContainer_NodeGuiCreated(object sender, NodeGuiCreatedEventArgs e)
        {
            if (mainLogic.Protocol.Length == 0)
                return;

            int localIndex;
            Node node;

            localIndex = mainLogic.Protocol.IndexFromHashKey(e.NodeHashCode);

            PDebug.Tag(this, "index: " + localIndex);

            if ((localIndex != -1))
            {
                node = mainLogic.Protocol.NodeList.Nodes[localIndex];
                // Stores resizability, position, size and tab page in one call; the size is passed
                // height first, then width.
                node.SetNodeLayoutInfo (e.IsResizable, e.Location.X, e.Location.Y,
                                        e.Size.Height, e.Size.Width, e.TabPageIndex);
            }

            protocolIsDirty = true;
            UpdateSaveMenuItems();
            UpdateExecButtons_protocolChanged();
        }

        /// <summary>
        /// Negative coordinates are clamped to zero before storing, so a panel reported at (-12,
        /// 40) is saved at (0, 40); an unmatched hash still marks the workflow dirty.
        /// </summary>
        void TabbedLayoutContainer_NodeGuiLocationChanged(object sender, NodeGuiLocationChangedEventArgs e)
        {
            if (mainLogic.Protocol.Length == 0)
                return;

            int localIndex;
            int x, y;
            Node node;
            x = (e.Location.X < 0) ? 0 : e.Location.X;
            y = (e.Location.Y < 0) ? 0 : e.Location.Y;
            localIndex = mainLogic.Protocol.IndexFromHashKey(e.NodeHashCode);

            PDebug.Tag(this, "index: " + localIndex);

            if (localIndex != -1)
            {
                node = mainLogic.Protocol.NodeList.Nodes[localIndex];
                node.LayoutInfo.X = x;
                node.LayoutInfo.Y = y;
            }

            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Same clamping for size: a reported width of -5 is saved as 0. Only the dirty flag and
        /// the Save items are refreshed, not the execution buttons.
        /// </summary>
        void TabbedLayoutContainer_NodeGuiSizeChanged(object sender, NodeGuiSizeChangedEventArgs e)
        {
            if (mainLogic.Protocol.Length == 0)
                return;

            int localIndex = mainLogic.Protocol.IndexFromHashKey(e.NodeHashCode);

            if (localIndex != -1)
            {
                Node node = mainLogic.Protocol.NodeList.Nodes[localIndex];
                node.LayoutInfo.Height = (e.Size.Height < 0) ? 0 : e.Size.Height;
                node.LayoutInfo.Width = (e.Size.Width < 0) ? 0 : e.Size.Width;
            }
            PDebug.Tag(this, "index: " + localIndex);

            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }


        /// <summary>
        /// The engine's structural-change event: the workflow becomes dirty, and the buttons,
        /// status text and Save items are worked out again.
        /// </summary>
        void MainLogic_ProtocolChanged(object sender, EventArgs e)
        {
            protocolIsDirty = true;
            UpdateExecButtons_protocolChanged();
            UpdateStatusBar();
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Modal; the dialog is disposed once ShowDialog returns.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox1 frm = new AboutBox1();
            frm.ShowDialog();
            frm.Dispose();
        }


        /// <summary>
        /// Builds the product name, version number and revision tag, and inserts only the file name
        /// without its folder when a workflow file is set. For example, a workflow at
        /// D:\exp\run1.moflo adds "-- run1.moflo" before the revision tag.
        /// </summary>
        private void UpdateTitleBar()
        {
            string revisionDateString = string.Format("-- [Rev {0} on {1}]", SvnInfo.Revision, SvnInfo.DateAndTime);

            if (currentProtocolFilename == null)
            {
                Text = string.Format("{0} {1} {2}", ProductNameString, SvnInfo.VersionNumber , revisionDateString);
            } else {
                Text = string.Format("{0} {1} -- {2} {3}",
                                     ProductNameString,
                                     SvnInfo.VersionNumber,
                                     Path.GetFileName(currentProtocolFilename),
                                     revisionDateString);
            }
        }


        /// <summary>
        /// Writes the product name, version number and revision, joined by hyphens, into the loaded
        /// workflow's settings. It runs only when a file name is set and does not mark the workflow
        /// dirty.
        /// </summary>
        private void UpdateMobiusVersionInProtocol()
        {
            if (currentProtocolFilename != null)
            {
                mainLogic.Protocol.settings.MobiusVersion = String.Format("{0}-{1}-{2}",
                                                                          ProductNameString,
                                                                          SvnInfo.VersionNumber,
                                                                          SvnInfo.Revision);
            }
        }


        // The persistentOpenPath is saved in the local machine registry.
        // This function writes the current value to the registry.
        private void WritePersistentPathToRegistry()
        {
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
            string path = string.Format(@"Software\{0}\{1}", SvnInfo.CopyrightHolder, SvnInfo.Name);
            try
            {
                Microsoft.Win32.RegistryKey sk1 = rk.CreateSubKey(path);
                if (sk1 != null)   // Don't access registry if user doesn't have permissions
                {
                    sk1.SetValue("open_path", persistentOpenPath);
                    sk1.Close();
                }
            }
            catch
            {
                Console.WriteLine("Unable to open the RUN subkey!");
            }
            // The hive handle is closed whether or not the write succeeded.
            rk.Close();
        }


        /// <summary>
        /// Loads a workflow into the engine and moves the whole window into the file-open state. It
        /// returns false, without changing currentProtocolFilename, for an empty name or when the
        /// engine returns an error string, which is shown here. The open paths respond to false by
        /// running Close to reset the window.
        /// </summary>
        private bool OpenProtocolFile(string filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return false;
            }

            // The engine receives the application folder, with a trailing backslash, as a separate
            // argument next to the file name.
            string tempStr = System.Windows.Forms.Application.StartupPath + "\\";
            string errorString = mainLogic.LoadProtocolFromFile(tempStr, filename);
            if (errorString != null)
            {
                MessageBox.Show(this, errorString, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            currentProtocolFilename = filename;

            // Must follow the file-name assignment, because the version stamp is skipped while
            // currentProtocolFilename is null.
            UpdateMobiusVersionInProtocol();

            if (protocolEditorForm != null)
            {
                // An editor that is already open is rebuilt and repainted so it shows the newly
                // loaded nodes.
                protocolEditorForm.DefineEditorViews();
                protocolEditorForm.Repaint();
            }

            //Initialize settings checkbox
            enableOutputCheckBox.Checked = mainLogic.Protocol.settings.OutputEnabled;
            // Assigning the checkbox and the spinner can raise their change handlers, which mark
            // the workflow dirty, so protocolIsDirty must be cleared after these assignments, not
            // before.
            versionSpinner.Value = mainLogic.Protocol.settings.OutputVersion;
            protocolIsDirty = false;
            UpdateExecButtons_protocolChanged();
            UpdateStatusBar();
            UpdateSaveMenuItems();

            WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;

            // Passing true lets Edit open even for a loaded workflow with no nodes.
            UpdateEditorEnabledState(true);
            layoutToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = true;
            UpdateTitleBar();

            WorkingDirectoryToolStripDropDownButton.Visible = true;
            PhaseTerminatorsToolStripDropDownButton.Visible = true;
            return true;
        }

        /// <summary>
        /// The return value is ignored; a failed load has already shown its error inside
        /// OpenProtocolFile.
        /// </summary>
        public void OpenProtocolFileFromCommandLine(string filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return;
            }

            OpenProtocolFile(filename);
        }


        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisableExecButtons();
            UpdateAnnotateButton(false);

            // tell the thread to stop
            mainLogic.RequestStop();

            // wait here until confirmation
            // UpdateToolBarItems_stopped called from MainLogicStopped
        }

        /// <summary>
        /// The buttons stay disabled until the paused event arrives and MainLogicPaused picks which
        /// to re-enable.
        /// </summary>
        private void toolStripButtonPause_Click(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Pause clicked");
            DisableExecButtons();
            mainLogic.RequestPause();
        }

        /// <summary>
        /// Plain Play: unchecking the hidden box first sets settings.OutputEnabled to false, and
        /// marks the workflow dirty if it was true, so ExecuteStartButton starts without recording.
        /// </summary>
        private void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            enableOutputCheckBox.Checked = false;
            UpdateAnnotateButton(false);
            ExecuteStartButton();
        }

        /// <summary>
        /// Shared start sequence for Play and for Play and Record. The warning label reads the
        /// checkbox the caller has just set, the editor is closed and the node panels disabled so
        /// the protocol cannot be edited mid-run, and FlushModifications moves pending panel edits
        /// into the protocol before RequestStart. A non-null return is an error message and is
        /// handled exactly like a stop with that message, which restores the idle UI.
        /// </summary>
        private void ExecuteStartButton()
        {
            UpdateOutputWarningLabel(true);

            DisableExecButtons();
            editToolStripMenuItem.Enabled = false;
            if (protocolEditorForm != null)
            {
                protocolEditorForm.Close();
            }
            layoutToolStripMenuItem.Enabled = false;
            // New and Open stay available during a run; with a non-empty protocol both start a
            // separate process rather than changing this window.
            newToolStripMenuItem.Enabled = true;
            openToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = false;
            loadToolStripMenuItem.Enabled = false;
            settingsToolStripMenuItem.Enabled = false;
            activationToolStripMenuItem.Enabled = false;

            tabbedLayoutContainer.DisableNodeGuis();
            tabbedLayoutContainer.FlushModifications();

            // tell the thread to start
            string returnValue;
            returnValue = mainLogic.RequestStart(enableOutputCheckBox.Checked);
            if(returnValue != null)
            {
                MainLogicStopped(returnValue);
            }
            // wait here until confirmation
            // UpdateToolBarItems_started called from MainLogicStarted
        }

        /// <summary>
        /// Same preparation as a start, but the engine performs a single step. On success the
        /// toolbar is darkened here, because a step raises the stepped event rather than started,
        /// and it stays dark until a stop resets it.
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

            string returnValue = mainLogic.RequestStepFwd();
            if (returnValue != null)
            {
                MainLogicStopped(returnValue);
            }
            else
            {
                toolStrip1.BackColor = Magic.ColorControlDarker;
            }
        }

        /// <summary>
        /// Prepares like step forward, then darkens the toolbar right after the request without
        /// waiting for the stepped-back event, which re-enables the buttons through
        /// MainLogicPaused.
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
            // If we are stopped then save any changes made in the GUI set up.
            // This shouldn't hurt anything else
            if (mainLogic.CurrentExecutionState == MainLogic.ExecutionState.Stopped)
            {
                tabbedLayoutContainer.FlushModifications();
            }

            mainLogic.RequestStepBack();

            toolStrip1.BackColor = Magic.ColorControlDarker;
        }

        /// <summary>
        /// With an empty protocol Application.Exit is called at once. In every case the handler
        /// then subscribes to the exited event and asks the engine to exit, so a non-empty workflow
        /// ends the application only when the engine confirms.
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
        /// Creates the editor on first use and reuses it afterwards, restoring it from minimised
        /// and bringing it forward. TopMost keeps it above the main window. Either way, the editor
        /// and the layout container are both told the selected tab so they agree on the current
        /// tab.
        /// </summary>
        private void OpenTheZenbeLorMobiusApplicationEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (protocolEditorForm == null)
            {
                protocolEditorForm = new ProtocolEditorMainForm(mainLogic);
                protocolEditorForm.FormClosed += new FormClosedEventHandler(ProtocolEditorForm_FormClosed);
                protocolEditorForm.SelectedNodeChanged += new EventHandler(ProtocolEditorForm_SelectedNodeChanged);
                protocolEditorForm.TopMost = true;
                protocolEditorForm.Show();
                
            }
            else
            {
                if (protocolEditorForm.WindowState == FormWindowState.Minimized)
                {
                    protocolEditorForm.WindowState = FormWindowState.Normal;
                }
                protocolEditorForm.Activate();
                protocolEditorForm.BringToFront();

            }

            protocolEditorForm.CurrentTabIndex = tabControl1.SelectedIndex;
            tabbedLayoutContainer.SetCurrentTabIndex(tabControl1.SelectedIndex);
            protocolEditorForm.GiveFocusToProtocolList();
        }

        /// <summary>
        /// Recolours every panel's title bar to show the selected node's neighbours: the selected
        /// node becomes Source, its providers Parent, its receivers Child and all other nodes
        /// Unselected. Receivers are written after providers, so a node that is both shows as
        /// Child. Example: four nodes, selection 1, providers {0} and receivers {2, 3} give
        /// [Parent, Source, Child, Child]. An out-of-range selection such as -1 leaves every node
        /// Unselected.
        /// </summary>
        void ProtocolEditorForm_SelectedNodeChanged(object sender, EventArgs e)
        {
            int len = mainLogic.Protocol.Length;
            if (len == 0)
            {
                return;
            }

            Node.State[] states = new Node.State[len];
            int i;

            for (i = 0; i < len; ++i)
            {
                states[i] = Node.State.Unselected;
            }

            int selIndex = mainLogic.Protocol.SelectedNodeIndex;

            if (selIndex >= 0 && selIndex < len)
            {
                states[selIndex] = Node.State.Source;

                int[] providerNodeIndexes = mainLogic.Protocol.GetProviderIndicesOfIndex(selIndex);
                if (providerNodeIndexes != null)
                {
                    for (i = 0; i < providerNodeIndexes.Length; ++i)
                    {
                        states[providerNodeIndexes[i]] = Node.State.Parent;
                    }
                }

                int[] receiverNodeIndexes = mainLogic.Protocol.GetReceiverIndicesOfIndex(selIndex);
                if (receiverNodeIndexes != null)
                {
                    for (i = 0; i < receiverNodeIndexes.Length; ++i)
                    {
                        states[receiverNodeIndexes[i]] = Node.State.Child;
                    }
                }
            }

            // The hashes are built by index so that states[i] and hashes[i] describe the same
            // node; they are the same hash codes that panel events report and IndexFromHashKey
            // resolves.
            int[] hashes = new int[len];
            for (i = 0; i < len; ++i)
            {
                hashes[i] = mainLogic.Protocol.NodeList.GetNodeFromIndex(i).GetHashCode();
            }

            tabbedLayoutContainer.UpdateTitlebarColors(hashes, states);
        }

        /// <summary>
        /// Clears the editor reference so the next Edit creates a new form, then resets the
        /// selection to -1 and recolours, which leaves every title bar Unselected.
        /// </summary>
        private void ProtocolEditorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (protocolEditorForm != null)
            {
                protocolEditorForm.Dispose();
            }
            protocolEditorForm = null;
            mainLogic.Protocol.SelectedNodeIndex = -1;
            ProtocolEditorForm_SelectedNodeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Decides in this order. While the workflow is running or paused the user must confirm the
        /// abort, and No cancels the close. A non-empty workflow in any state other than Done,
        /// including Stopped, cancels this close and asks the engine to abort and exit; the
        /// application then quits from MainLogic_Exited. Only an empty or Done workflow reaches the
        /// flush and the unsaved-changes prompt, where Cancel keeps the window open.
        /// </summary>
        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!WarnIfProcedureActive())
            {
                e.Cancel = true;
                return;
            }

            if (mainLogic.Protocol.Length != 0 && mainLogic.CurrentExecutionState != MainLogic.ExecutionState.Done)
            {
                e.Cancel = true;
                mainLogic.NodeLogicExited += new EventHandler(MainLogic_Exited);
                mainLogic.RequestAbort();
                mainLogic.RequestExit();
                return;
            }

            tabbedLayoutContainer.FlushModifications();

            if (WarnIfProtocolDirty())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Panel edits are flushed first so the file holds the current layout; without a file name
        /// the command becomes Save As.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PDebug.Tag(this, "Save file: " + currentProtocolFilename);

            tabbedLayoutContainer.FlushModifications();
            if (currentProtocolFilename == null) 
            {
                saveAsToolStripMenuItem_Click(sender, e);
            } 
            else 
            {
            mainLogic.Protocol.SaveToFile(currentProtocolFilename);
            protocolIsDirty = false;
            UpdateSaveMenuItems();
            }
        }

        /// <summary>
        /// Save is enabled only for a dirty workflow that has a file name; a dirty workflow without
        /// one leaves Save as it was. Save As is enabled after every call, which is why Close
        /// disables it only after calling this method. Moves onto the UI thread through Invoke when
        /// needed.
        /// </summary>
        private void UpdateSaveMenuItems()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateSaveMenuItems));
                return;
            }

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

        /// <summary>
        /// After OK the new name is stored and passed to SetWorkflowBaseName before SaveToFile. The
        /// file's folder then becomes the persistent open path and is written to the registry.
        /// Cancel changes nothing except refreshing the Save items.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tabbedLayoutContainer.FlushModifications();

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = String.Format("protocol files (*.{0})|*.{0}|All files (*.*)|*.*",
                "moflo");

            saveFileDialog.FilterIndex = 0;

            if (String.IsNullOrEmpty(persistentOpenPath))
            {
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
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
                mainLogic.Protocol.settings.SetWorkflowBaseName(currentProtocolFilename);
                mainLogic.Protocol.SaveToFile(saveFileDialog.FileName);
                protocolIsDirty = false;
                UpdateTitleBar();

                WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;

                // We need to do this in case the a dialog on the open button 
                // was  canceled
                FileInfo fi = new FileInfo(saveFileDialog.FileName);
                persistentOpenPath = fi.DirectoryName;
                WritePersistentPathToRegistry();

                //Make start with output available after the first save is made
                toolStripButtonStartWithOutput.Enabled = true;
                WorkingDirectoryToolStripDropDownButton.Visible = true;
                PhaseTerminatorsToolStripDropDownButton.Visible = true;
            }
            saveFileDialog.Dispose();

            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Lets Invoke carry the dialog outcome from the UI thread back to a caller on another
        /// thread.
        /// </summary>
        delegate bool BoolReturnInvoker();
        /// <summary>
        /// Returns true when the caller must abandon its action. Yes saves first and returns false,
        /// or true when the workflow is still unsaved (Save As cancelled); No returns false, and
        /// Cancel returns true; a clean or empty workflow returns false without asking.
        /// </summary>
        bool WarnIfProtocolDirty()
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new BoolReturnInvoker(WarnIfProtocolDirty));
            }

            if (protocolIsDirty && mainLogic.Protocol.Length > 0)
            {
                DialogResult r;
                r = MessageBox.Show(this,
                                    "There are unsaved changes.\nWould you like to save the current protocol?",
                                    "Warning",
                                    MessageBoxButtons.YesNoCancel,
                                    MessageBoxIcon.Warning);
                if (r == DialogResult.Yes)
                {
                    saveToolStripMenuItem_Click(null, null);
                    if (protocolIsDirty)
                    {
                        return true;
                    }
                }
                if (r == DialogResult.Cancel)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opposite sense to WarnIfProtocolDirty: it returns true when it is fine to continue.
        /// Stopped or Done needs no question; otherwise Yes continues and No returns false.
        /// </summary>
        bool WarnIfProcedureActive()
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new BoolReturnInvoker(WarnIfProcedureActive));
            }

            if (mainLogic.CurrentExecutionState != MainLogic.ExecutionState.Stopped &&
                mainLogic.CurrentExecutionState != MainLogic.ExecutionState.Done)
            {
                DialogResult r;
                r = MessageBox.Show(this,
                                    "The workflow is running or paused.\nAbort and exit?",
                                    "Warning",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning);

                if (r == DialogResult.Yes)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        // If File/New is run from a protocol having a non-zero length
        //then  a new main window is opened. If the length is ZERO we just 
        // reset the current window
        public void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Prepare to open a new window for the new protocol
            if (mainLogic.Protocol.Length != 0)
            {
                string newMainProgramPath = System.Windows.Forms.Application.StartupPath + "\\" + "ZenbeLor.Mobius.Application.exe";
                Process.Start(newMainProgramPath, "blank");
                return;
           }

            // Load a new node library if we don't have one yet
            if (mainLogic.NodeLibrary.Length == 0)
            {
                // With these arguments the format yields "<application
                // folder>\mobius_files\libraries\electrophysiology\main.xml". A load error is
                // shown, but the new workflow is still prepared.
                string pathToDefaultLibrary = string.Format("{0}\\{1}{2}\\{3}",
                                                                System.Windows.Forms.Application.StartupPath,
                                                                "mobius_files\\libraries\\",
                                                                "electrophysiology",
                                                                "main.xml");
                string libraryErrorMessage = mainLogic.NodeLibrary.LoadFromFile(pathToDefaultLibrary);
                if (libraryErrorMessage != null)
                {
                    MessageBox.Show(this,libraryErrorMessage, "Unable to load default library", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Cleared so that a blank workflow is not reported as unsaved.
            protocolIsDirty = false;
            UpdateExecButtons_protocolChanged();
            UpdateStatusBar();
            UpdateSaveMenuItems();

            WorkingDirectoryToolStripDropDownButton.ToolTipText = mainLogic.Protocol.settings.BaseDirectory;

            // A first tab is needed before panels can be placed. AddTab names it Main without
            // asking, and if no tab can be added the method returns before the editor opens.
            if (tabbedLayoutContainer.NumTabPages < 1)
            {
                if (!AddTab())
                {
                    return;
                }
            }

            // The editor opens automatically for a blank workflow; an editor that is already open
            // is rebuilt and synced to the selected tab instead.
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
            UpdateEditorEnabledState(true);
            layoutToolStripMenuItem.Enabled = true;
            closeToolStripMenuItem.Enabled = true;

        }

        private void userGuideToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // Fixed location under the application folder; Process.Start on an .html path opens it
            // with the program the shell associates with that file type, and a failure is shown
            // with its message.
            string userGuidePath = System.Windows.Forms.Application.StartupPath + "\\mobius_files\\libraries\\electrophysiology\\user_guide\\user_guide\\user_guide.html";

            if (File.Exists(userGuidePath))
            {
                try 
                {
                    Process.Start(userGuidePath);
                }
                catch (Exception x)
                {
                    System.Windows.Forms.MessageBox.Show ("Found User Guide file but failed to open it in browser: " + x.Message);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show ("Cannot find user guide at " + userGuidePath);
            }
        }

        /// <summary>
        /// Moving the pointer onto the menu bar flushes pending panel edits, so the menu command
        /// that follows works on an up-to-date protocol.
        /// </summary>
        private void menuStrip1_MouseEnter(object sender, EventArgs e)
        {
            tabbedLayoutContainer.FlushModifications();
        }

        /// <summary>
        /// Same for the toolbar, which also brings the layout container up to date with the
        /// selected tab before a run or step command.
        /// </summary>
        private void toolStrip1_MouseEnter(object sender, EventArgs e)
        {
            tabbedLayoutContainer.FlushModifications();
            tabbedLayoutContainer.SetCurrentTabIndex(tabControl1.SelectedIndex);
            
        }

        private void addTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddTab();
        }

        /// <summary>
        /// Returns false, adding nothing, when the dialog is cancelled or the name is empty; a
        /// successful add marks the workflow dirty.
        /// </summary>
        private bool AddTab()
        {

            string tabName=null;
            // Don't ask for a name the first time. Just call it main
            if (tabbedLayoutContainer.NumTabPages == 0)
            {
                tabName = "Main";
            }
            else
            {
                TabNameDialog dialog = new TabNameDialog();
                DialogResult result = dialog.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    tabName = dialog.TabName;
                }
                dialog.Dispose();
            }
            
            if (String.IsNullOrEmpty(tabName))
            {
                return false;
            }
            tabbedLayoutContainer.AddTab(tabName);
            protocolIsDirty = true;
            UpdateSaveMenuItems();
            return true;
        }

        /// <summary>
        /// Nothing changes if the container refuses the removal. Otherwise the removed index is
        /// passed to DecrementTabIndexAfter, which must follow the successful removal, and the
        /// workflow is marked dirty.
        /// </summary>
        private void deleteTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedTabIndex;
            selectedTabIndex = tabControl1.SelectedIndex;
            if (!tabbedLayoutContainer.RemoveTabAt(selectedTabIndex))
            {
                return;
            }
            mainLogic.Protocol.DecrementTabIndexAfter(selectedTabIndex);
            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            int selectedIndex = tabControl1.SelectedIndex;
            
            // if the part was instantiated from the disk then there is a possibility that the
            // protocol editor has been instantiated, but hasn't been brought to the front for the 
            // first time.....we have to have this if loop here to protect against dereferencing null object
            if (protocolEditorForm!=null)
            { 
                protocolEditorForm.CurrentTabIndex = selectedIndex;
            }
            // The layout container also needs to know about which tab is selected
            if (tabbedLayoutContainer != null)
            {
                tabbedLayoutContainer.SetCurrentTabIndex(selectedIndex);
            }
        }

        /// <summary>
        /// The dialog is pre-filled with the current name. An empty new name or a cancel leaves the
        /// tab unchanged; otherwise the tab page and the container are both renamed and the
        /// workflow is marked dirty.
        /// </summary>
        private void renameTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int tabIndex = tabControl1.SelectedIndex;
            if (tabIndex < 0)
            {
                return;
            }

            TabNameDialog dialog = new TabNameDialog();
            dialog.TabName = tabControl1.TabPages[tabIndex].Text;
            DialogResult result = dialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                string newTabName = dialog.TabName;
                if (newTabName.Length > 0)
                {
                    tabControl1.TabPages[tabIndex].Text = newTabName;
                    tabbedLayoutContainer.RenameTab(tabIndex,newTabName);
                    protocolIsDirty = true;
                    UpdateSaveMenuItems();
                }
            }
            dialog.Dispose();
        }

        /// <summary>
        /// Removes tabs from the last one backwards; if any removal is refused it returns at once
        /// and skips setting the dirty flag.
        /// </summary>
        private void deleteAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            while (tabbedLayoutContainer.NumTabPages > 0)
            {
                if (!tabbedLayoutContainer.RemoveTabAt(tabbedLayoutContainer.NumTabPages-1))
                {
                    return;
                }
            }
            protocolIsDirty = true;
            UpdateSaveMenuItems();
        }

        /// <summary>
        /// Full reset to the no-workflow state. The editor is closed and edits flushed before the
        /// prompt, so the prompt covers them; Cancel leaves everything as it was. After that the
        /// engine is asked to exit and the protocol is reset, and every later line works on the
        /// reset protocol: file name and base name cleared, phases deleted, tabs removed, Close,
        /// Edit and Layout disabled, the base directory cleared under the settings lock and the
        /// output drop-downs hidden.
        /// </summary>
        public void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (protocolEditorForm!=null)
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
            mainLogic.Protocol.settings.SetWorkflowBaseName(currentProtocolFilename);
            UpdateTitleBar();
            UpdateStatusBar();
            UpdateExecButtons_protocolChanged();
            
            UpdateSaveMenuItems();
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
            // Must come after UpdateSaveMenuItems, which always enables Save As.
            saveAsToolStripMenuItem.Enabled = false;
            WorkingDirectoryToolStripDropDownButton.Visible = false;
            PhaseTerminatorsToolStripDropDownButton.Visible = false;
        }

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
        /// Opens the output base directory in Explorer and does nothing when it is empty. The path
        /// is copied under the lock, and the process starts after the lock is released.
        /// </summary>
        private void BaseDirToolStripButton_Click(object sender, EventArgs e)
        {
            string BaseDir=null;
            lock (mainLogic.Protocol.settings)
            {
                if (String.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
                {
                    return;
                }
                BaseDir=mainLogic.Protocol.settings.BaseDirectory;
            }

            string windir = System.Environment.GetEnvironmentVariable("WINDIR");
            System.Diagnostics.Process prc = new System.Diagnostics.Process();
            prc.StartInfo.FileName = windir +"\\"+ "explorer.exe";

            // Quote characters are removed and the whole path is wrapped in quotes, so a folder
            // such as C:\My Data\run 1 reaches Explorer as one argument.
            prc.StartInfo.Arguments = "\"" + BaseDir.Replace("\"", "") + "\"";
            prc.Start();
            prc.Dispose();
        }

        /// <summary>
        /// Copies every workflow file in the base directory to a folder chosen in the dialog, then
        /// opens the copy of the current workflow from there. It returns at once during a run, with
        /// no open file, or with no base directory.
        /// </summary>
        private void cloneAllWorkflowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!cloneExperimentEnabled)
            {
                return;
            }

            if (currentProtocolFilename == null)
            {
                return;
            }

            string srcDirectory=null;
            lock (mainLogic.Protocol.settings)
            {
                srcDirectory = mainLogic.Protocol.settings.BaseDirectory;
            }
            if (String.IsNullOrEmpty(srcDirectory))
            {
                return;
            }

            CloneExperimentDialog cloneDialog;
            cloneDialog = new CloneExperimentDialog(srcDirectory);
            if (cloneDialog.ShowDialog() == DialogResult.OK)
            {
                PDebug.Tag(this, String.Format("Source: {0}, Destination: {1}", srcDirectory, cloneDialog.DestinationPath));
                string protocolBaseName = Path.GetFileName(currentProtocolFilename);
                // Closing may prompt to save. Save As is still enabled afterwards only when the
                // close stopped early at Cancel, and in that case the workflow is saved before
                // copying.
                closeToolStripMenuItem_Click(this, EventArgs.Empty);
                if (saveAsToolStripMenuItem.Enabled)
                {
                    saveToolStripMenuItem_Click(this, EventArgs.Empty);
                }
                // Only files with the workflow extension directly in the base directory are
                // copied, overwriting same-named files at the destination; the current workflow's
                // file name is then reopened from there.
                DirectoryInfo srcInfo = new DirectoryInfo(srcDirectory);
                FileInfo[] workflows = srcInfo.GetFiles(String.Format("*.{0}",
                     "moflo"));
                foreach (FileInfo workflow in workflows)
                {
                    File.Copy(workflow.FullName, cloneDialog.DestinationPath + @"\" + workflow.Name, true);
                }
                OpenProtocolFile(cloneDialog.DestinationPath + @"\" + protocolBaseName);
            }
            cloneDialog.Dispose();
        }

        /// <summary>
        /// With an empty workflow loaded, the chosen file opens in this window. Otherwise the file
        /// name is handed to the shell, which opens it outside this window, and this window is left
        /// unchanged. Any exception is caught and shown with the handler name.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = String.Format("Workflow files (*.{0})|*.{0}|All files (*.*)|*.*",
                    "moflo");

                openFileDialog.FilterIndex = 0;
                if (String.IsNullOrEmpty(persistentOpenPath))
                {
                    openFileDialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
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
                    string filename;
                    filename = openFileDialog.FileName;
                    openFileDialog.Dispose();

                    if (mainLogic.Protocol.Length != 0)
                    {
                        ProcessStartInfo info = new ProcessStartInfo(filename);
                        Process.Start(info);
                        return;
                    }

                    // On success the folder is remembered and written to the registry, Save As is
                    // enabled, and a missing workflow base name is taken from the path; on failure
                    // Close resets the window.
                    bool success = OpenProtocolFile(filename);
                    if (success)
                    {
                        FileInfo fi = new FileInfo(filename);
                        persistentOpenPath = fi.DirectoryName;
                        WritePersistentPathToRegistry();
                        saveAsToolStripMenuItem.Enabled = true;
                        if (String.IsNullOrEmpty(mainLogic.Protocol.settings.WorkflowBaseName))
                        {
                            mainLogic.Protocol.settings.SetWorkflowBaseName(filename);
                        }
                    }
                    else
                    {
                        closeToolStripMenuItem_Click(null, null);
                    }
                }
            }
            catch (Exception exception)
            {
               System.Windows.Forms.MessageBox.Show ("openToolStripMenuItem_Click: " + exception.Message);
            }
        }

        /// <summary>
        /// Like Open, but it starts in the templates folder. A loaded template loses its base
        /// directory and file name, so Save goes to Save As and Play and Record asks for a location
        /// before recording, leaving the template file itself unchanged.
        /// </summary>
        private void fromTemplatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = String.Format("protocol files (*.{0})|*.{0}|All files (*.*)|*.*",
                 "moflo");

            openFileDialog.FilterIndex = 0;
            openFileDialog.InitialDirectory = System.Windows.Forms.Application.StartupPath + @"\mobius_files\Workflow Templates\";
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DefaultExt = "moflo";
            openFileDialog.Multiselect = false;
            openFileDialog.ShowReadOnly = false;
            openFileDialog.Title = "Open Workflow Template";
            openFileDialog.ValidateNames = true;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string filename;
                filename = openFileDialog.FileName;
                openFileDialog.Dispose();


                if (mainLogic.Protocol.Length != 0)
                {
                    ProcessStartInfo info = new ProcessStartInfo(filename);
                    Process.Start(info);
                    return;
                }


                bool success = OpenProtocolFile(filename);
                if (success)
                {
                    mainLogic.Protocol.settings.BaseDirectory=null;
                    WorkingDirectoryToolStripDropDownButton.ToolTipText = null;
                    currentProtocolFilename = null; //Makes tile bar not display a protocol file name
                    UpdateTitleBar();
                    UpdateSaveMenuItems();
                }
                else
                {
                    closeToolStripMenuItem_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Once the key is accepted, the current workflow is closed (which may prompt), the key
        /// file is read again and editor availability is worked out with false, so Edit returns
        /// only once a workflow with nodes is loaded.
        /// </summary>
        private void activationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ActivationDialog ad = new ActivationDialog(mainLogic.CopyProtection);
            DialogResult result1 = ad.ShowDialog(this);
            if (result1 == DialogResult.OK)
            {
                closeToolStripMenuItem_Click(null, null);
                mainLogic.CopyProtection.ReadKeysFile();
                UpdateEditorEnabledState(false);
            }
            ad.Dispose();
        }

        /// <summary>
        /// Recording needs a base directory. Without one, Save As is offered, and if there is still
        /// none afterwards the command stops. Checking the hidden box then sets
        /// settings.OutputEnabled before the shared start sequence.
        /// </summary>
        private void toolStripButtonStartWithOutput_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
            {
                saveAsToolStripMenuItem_Click(this, EventArgs.Empty);
            }
            if (String.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
            {
                return;
            }

            enableOutputCheckBox.Checked = true;
            UpdateAnnotateButton(false);
            ExecuteStartButton();
        }

        /// <summary>
        /// Adds a named phase marker to the protocol through MarkPhase and marks the workflow
        /// dirty; a cancelled dialog changes nothing.
        /// </summary>
        private void AnnotateStripButton_Click(object sender, EventArgs e)
        {
            AnnotateDialog dialog = new AnnotateDialog();
            DialogResult result = dialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                mainLogic.Protocol.MarkPhase(dialog.PhaseName);
                TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);
            }
            dialog.Dispose();
        }

        /// <summary>
        /// Both delete commands change only the protocol's phase list, then mark the workflow
        /// dirty.
        /// </summary>
        private void deleteLastTerminatorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mainLogic.Protocol.DeleteLastPhase();
            TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);
        }

        private void deleteAllTerminatorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mainLogic.Protocol.DeleteAllPhases();
            TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// The chosen colour is stored in the settings, applied to the existing charts at once, and
        /// the workflow is marked dirty; Cancel changes nothing.
        /// </summary>
        private void chartColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ColorDialog cdDialog = new ColorDialog();
            cdDialog.SolidColorOnly = true;
            cdDialog.AllowFullOpen = true;
            cdDialog.AnyColor = true;
            DialogResult result = cdDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                mainLogic.Protocol.settings.ChartBackColor = cdDialog.Color;
                tabbedLayoutContainer.UpdateChartColors(cdDialog.Color);
                TabbedLayoutContainer_SettingsChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens the folder browser at the current base directory, or at the persistent open path
        /// when none is set. On OK the folder becomes both the base directory and the persistent
        /// path, but the path is not written to the registry here. The workflow file does not store
        /// the base directory (saving resets it to the file's folder), so the workflow is not
        /// marked dirty.
        /// </summary>
        private void changeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                FolderBrowserDialog folderOpenDialog = new FolderBrowserDialog();
                folderOpenDialog.ShowNewFolderButton = true;
                if (String.IsNullOrEmpty(mainLogic.Protocol.settings.BaseDirectory))
                {
                    folderOpenDialog.SelectedPath = persistentOpenPath;
                }
                else
                {
                    folderOpenDialog.SelectedPath = mainLogic.Protocol.settings.BaseDirectory;
                }
                if (folderOpenDialog.ShowDialog() == DialogResult.OK)
                {
                    string folderPath = folderOpenDialog.SelectedPath;
                    folderOpenDialog.Dispose();
                    persistentOpenPath = folderPath;
                    mainLogic.Protocol.settings.BaseDirectory = folderPath;
                    WorkingDirectoryToolStripDropDownButton.ToolTipText = folderPath;
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("openToolStripMenuItem_Click: " + exception.Message);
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

       


    }
}
