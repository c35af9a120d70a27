/*
 * Builds one panel from three child node panels, each bound to a sub-node of the logic: extraction
 * settings and spike traces side by side on top, with the channel grid below. Threshold changes in
 * the settings panel reach both displays through registered callbacks. Clicking a grid channel
 * changes the traces' channel, and a channel change in the traces highlights that channel in the
 * grid. Settings changes in any child are raised as this node's own, and flushing is passed on to
 * every child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Nodes;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class ExtractSpikesAdvancedGui : BaseNodeGui
    {
        private ExtractSpikesAdvancedNode logic;

        //UI Instances

        private ExtractLongSpikesGui es_gui;
        private DisplayExtractedSpikesTracesGui des_gui;
        private GridDisplayGui grid_gui;
        private System.ComponentModel.IContainer components;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem applyToAllToolStripMenuItem;

        /// <summary>
        /// Used by the plugin system to create nodes.
        /// </summary>
        public ExtractSpikesAdvancedGui()
        {
        }

        public ExtractSpikesAdvancedGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            logic = (ExtractSpikesAdvancedNode)nodeLogic;
            InitializeComponent();

            //Instantiate UIs for the contents

            es_gui = new ExtractLongSpikesGui(logic.ElsNode);
            // The settings panel is built first because both displays take it as their shared
            // threshold source.
            des_gui = new DisplayExtractedSpikesTracesGui(logic.DesNode, es_gui);
            grid_gui = new GridDisplayGui(logic.GridNode, es_gui);

            //Set the node UI interface in the extract spike node so that
            //it can send the onclick requests to each node accordingly.

            logic.ElsNode.SetNodeUiInterface(es_gui);
            logic.DesNode.SetNodeUiInterface(des_gui);
            logic.GridNode.SetNodeUiInterface(grid_gui);

            //Layout each item in the Node UI

            es_gui.Top = 0;
            es_gui.Left = 0;
            // The settings panel copies the traces panel's height, so the two top panels form a
            // row of equal height.
            es_gui.Height = des_gui.Height;

            des_gui.Top = 0;
            des_gui.Left = es_gui.Right+1;
            // The traces panel fills the width left after the settings panel and a one-pixel gap.
            // For example, an 815-wide content panel with a 300-wide settings panel gives 514.
            des_gui.Width = contentPanel.Width - es_gui.Width - 1;
            
            // The right anchor lets only the traces panel stretch when the node widens.
            des_gui.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            grid_gui.Top = es_gui.Bottom + 1;
            grid_gui.Left = 0;
            // The grid takes the height left below the top row.
            grid_gui.Height = contentPanel.Height - es_gui.Height;

            grid_gui.Height = contentPanel.Height - es_gui.Height;
            grid_gui.Width = contentPanel.Width;

            // The grid is anchored on all sides, so it absorbs any resizing in both directions.
            grid_gui.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            //Clear the titles of the contained node UIs
            es_gui.Title = "";
            des_gui.Title = "";
            grid_gui.Title = "";


            //Put handlers for node changed things into the logic

            es_gui.SettingsChanged += new EventHandler(NodeGuiSettingsChanged);
            des_gui.SettingsChanged += new EventHandler(NodeGuiSettingsChanged);
            // Every child's changes are routed to one handler, so a change anywhere counts as a
            // change to this composite node.
            grid_gui.SettingsChanged += new EventHandler(NodeGuiSettingsChanged); ;


            //Add Conents to the panel

            contentPanel.Controls.Add(es_gui);
            contentPanel.Controls.Add(des_gui);
            contentPanel.Controls.Add(grid_gui);

            //Put the Display Extract Spikes and Grid Display in touch with each other through events

            ((ISharedThresholds)es_gui).RegisterUpdateThresholdsCallback(des_gui.UpdateThresholdValue);
            ((ISharedThresholds)es_gui).RegisterUpdateThresholdsCallback(grid_gui.UpdateThresholdValues);

            grid_gui.SubscribeToGridChannelClick(des_gui.ChangeChannel);
            
            // The grid is synced once at startup, because the ChannelChange subscription below
            // covers only later changes.
            grid_gui.HighlightChannel(des_gui.GetCurrentChannel());

            //Link the channel change event to the channel highlighting
            //within the grid gui.

            des_gui.ChannelChange += grid_gui.HighlightChannel;
        }

        private void NodeGuiSettingsChanged(object sender, EventArgs e)
        {
            FireSettingsChanged();
        }

        protected override void FlushModifications_OnGuiThread()
        {
            // Each child flushes its own pending edits, since this node keeps none of its own.
            es_gui.FlushModifications();
            des_gui.FlushModifications();
            grid_gui.FlushModifications();
        }

        /// <summary>
        /// The minimum size equals the initial size, so the node can never shrink below the layout
        /// computed in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.applyToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Size = new System.Drawing.Size(815, 572);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.applyToAllToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip1.Size = new System.Drawing.Size(137, 26);
            // 
            // applyToAllToolStripMenuItem
            // 
            this.applyToAllToolStripMenuItem.Name = "applyToAllToolStripMenuItem";
            this.applyToAllToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.applyToAllToolStripMenuItem.Text = "Apply to All";
            // 
            // ExtractSpikesAdvancedGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(815, 599);
            this.Name = "ExtractSpikesAdvancedGui";
            this.Size = new System.Drawing.Size(815, 599);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
