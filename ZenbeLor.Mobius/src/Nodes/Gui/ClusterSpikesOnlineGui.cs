/*
 * Windows Forms panel that edits a spike-clustering node's settings and shows, for one channel,
 * which cell each cluster is assigned to. Every edit handler parses its control's text, writes the
 * value into the node's shared settings while holding ssLock, and then calls FireSettingsChanged
 * after the lock is released. Text that fails to parse is replaced by the stored value, and a
 * value equal to the stored one returns early without firing. Changing the similarity radius or
 * the minimum spike count also calls the node's ResetClusters. The grid is rebuilt from a copy of
 * the selected channel's relevant clusters, and edits to it write MappedTo on the raw cluster
 * found through Relevant2Raw.
 */
namespace ZenbeLor.Mobius.Nodes.Gui
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.IO;

    using ZenbeLor.Mobius.Logic;
    using ZenbeLor.Mobius.Logic.Tools;

    /// <summary>
    /// Holds no settings of its own: every value shown is read from, and every edit written back
    /// to, the node passed to the constructor.
    /// </summary>
    public class ClusterSpikesOnlineGui : BaseNodeGui
    {
        #region User-interface stuff
        
        /// <summary>
        /// Holds the similarity radius as a percentage; only values above 0 and up to 100 are
        /// accepted.
        /// </summary>
        private TextBox maxDistanceTextBox;
        private Label label1;
        private Button ResetCentroidsButton;
        private CheckBox freezeCentroidsCheckBox;
        private DataGridView ClusterDataGridView;
        private Label label2;
        /// <summary>
        /// Shows channels numbered from 1, while settings.Channel is zero-based.
        /// </summary>
        private ComboBox ChannelComboBox;
        private Button ResetMappingButton;
        private GroupBox groupBox3;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private CheckBox FilenameEnabledCheckBox;
        private Button FilenameBrowseButton;
        private TextBox FilenameTextBox;
        private Panel panel1;
        /// <summary>
        /// The four grid columns are addressed by index elsewhere: 0 colour, 1 cluster label, 2
        /// cell number, 3 spike count; only column 2 is editable.
        /// </summary>
        private DataGridViewTextBoxColumn Color;
        private DataGridViewTextBoxColumn Cluster;
        private DataGridViewTextBoxColumn Cell;
        private DataGridViewTextBoxColumn NumSpikes;
        private Label label3;
        private ComboBox MinNumSpikesComboBox;
        private ContextMenuStrip contextMenuStrip1;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private Panel panel2;
        private Label label4;
        private Label label5;
        
        /// <summary>
        /// Creates the controls and wires their events; the channel list starts as the strings "1"
        /// to "64", which UpdateDisplay_OnGuiThread later replaces with int items.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.maxDistanceTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ResetCentroidsButton = new System.Windows.Forms.Button();
            this.freezeCentroidsCheckBox = new System.Windows.Forms.CheckBox();
            this.ChannelComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ResetMappingButton = new System.Windows.Forms.Button();
            this.ClusterDataGridView = new System.Windows.Forms.DataGridView();
            this.Color = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Cluster = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Cell = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NumSpikes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.FilenameEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.FilenameBrowseButton = new System.Windows.Forms.Button();
            this.FilenameTextBox = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.MinNumSpikesComboBox = new System.Windows.Forms.ComboBox();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ClusterDataGridView)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.groupBox3);
            this.contentPanel.Controls.Add(this.groupBox2);
            this.contentPanel.Controls.Add(this.groupBox1);
            this.contentPanel.Size = new System.Drawing.Size(380, 241);
            // 
            // maxDistanceTextBox
            // 
            this.maxDistanceTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maxDistanceTextBox.Location = new System.Drawing.Point(97, 18);
            this.maxDistanceTextBox.Name = "maxDistanceTextBox";
            this.maxDistanceTextBox.Size = new System.Drawing.Size(35, 21);
            this.maxDistanceTextBox.TabIndex = 0;
            this.maxDistanceTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.maxDistanceTextBox_KeyDown);
            this.maxDistanceTextBox.Leave += new System.EventHandler(this.maxDistanceTextBox_Leave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Similarity Radius";
            // 
            // ResetCentroidsButton
            // 
            this.ResetCentroidsButton.Location = new System.Drawing.Point(24, 115);
            this.ResetCentroidsButton.Name = "ResetCentroidsButton";
            this.ResetCentroidsButton.Size = new System.Drawing.Size(106, 23);
            this.ResetCentroidsButton.TabIndex = 3;
            this.ResetCentroidsButton.Text = "Reset Centroids";
            this.ResetCentroidsButton.UseVisualStyleBackColor = true;
            this.ResetCentroidsButton.Click += new System.EventHandler(this.ResetCentroidsButton_Click);
            // 
            // freezeCentroidsCheckBox
            // 
            this.freezeCentroidsCheckBox.AutoSize = true;
            this.freezeCentroidsCheckBox.Location = new System.Drawing.Point(26, 94);
            this.freezeCentroidsCheckBox.Name = "freezeCentroidsCheckBox";
            this.freezeCentroidsCheckBox.Size = new System.Drawing.Size(104, 17);
            this.freezeCentroidsCheckBox.TabIndex = 4;
            this.freezeCentroidsCheckBox.Text = "Freeze centroids";
            this.freezeCentroidsCheckBox.UseVisualStyleBackColor = true;
            this.freezeCentroidsCheckBox.CheckedChanged += new System.EventHandler(this.freezeCentroidsCheckBox_CheckedChanged);
            // 
            // ChannelComboBox
            // 
            this.ChannelComboBox.FormattingEnabled = true;
            this.ChannelComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18",
            "19",
            "20",
            "21",
            "22",
            "23",
            "24",
            "25",
            "26",
            "27",
            "28",
            "29",
            "30",
            "31",
            "32",
            "33",
            "34",
            "35",
            "36",
            "37",
            "38",
            "39",
            "40",
            "41",
            "42",
            "43",
            "44",
            "45",
            "46",
            "47",
            "48",
            "49",
            "50",
            "51",
            "52",
            "53",
            "54",
            "55",
            "56",
            "57",
            "58",
            "59",
            "60",
            "61",
            "62",
            "63",
            "64"});
            this.ChannelComboBox.Location = new System.Drawing.Point(99, 2);
            this.ChannelComboBox.Name = "ChannelComboBox";
            this.ChannelComboBox.Size = new System.Drawing.Size(45, 21);
            this.ChannelComboBox.TabIndex = 6;
            this.ChannelComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelComboBox_SelectedIndexChanged);
            this.ChannelComboBox.Leave += new System.EventHandler(this.ChannelComboBox_Leave);
            this.ChannelComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelComboBox_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(45, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Channel";
            // 
            // ResetMappingButton
            // 
            this.ResetMappingButton.Location = new System.Drawing.Point(41, 31);
            this.ResetMappingButton.Name = "ResetMappingButton";
            this.ResetMappingButton.Size = new System.Drawing.Size(106, 23);
            this.ResetMappingButton.TabIndex = 8;
            this.ResetMappingButton.Text = "Reset Mapping";
            this.ResetMappingButton.UseVisualStyleBackColor = true;
            this.ResetMappingButton.Click += new System.EventHandler(this.ResetMappingButton_Click);
            // 
            // ClusterDataGridView
            // 
            this.ClusterDataGridView.AllowUserToAddRows = false;
            this.ClusterDataGridView.AllowUserToDeleteRows = false;
            this.ClusterDataGridView.AllowUserToResizeColumns = false;
            this.ClusterDataGridView.AllowUserToResizeRows = false;
            this.ClusterDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ClusterDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.ClusterDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ClusterDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.ClusterDataGridView.ColumnHeadersHeight = 18;
            this.ClusterDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.ClusterDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Color,
            this.Cluster,
            this.Cell,
            this.NumSpikes});
            this.ClusterDataGridView.ContextMenuStrip = this.contextMenuStrip1;
            this.ClusterDataGridView.Location = new System.Drawing.Point(2, 0);
            this.ClusterDataGridView.MultiSelect = false;
            this.ClusterDataGridView.Name = "ClusterDataGridView";
            this.ClusterDataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ClusterDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.ClusterDataGridView.RowHeadersVisible = false;
            this.ClusterDataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.ClusterDataGridView.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.ClusterDataGridView.RowTemplate.Height = 15;
            this.ClusterDataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ClusterDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.ClusterDataGridView.ShowCellToolTips = false;
            this.ClusterDataGridView.ShowEditingIcon = false;
            this.ClusterDataGridView.Size = new System.Drawing.Size(192, 140);
            this.ClusterDataGridView.TabIndex = 6;
            this.ClusterDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.ClusterDataGridView_CellEndEdit);
            this.ClusterDataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ClusterDataGridView_KeyDown);
            // 
            // Color
            // 
            this.Color.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Color.HeaderText = "";
            this.Color.MaxInputLength = 0;
            this.Color.Name = "Color";
            this.Color.ReadOnly = true;
            this.Color.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Color.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Color.Width = 17;
            // 
            // Cluster
            // 
            this.Cluster.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Cluster.HeaderText = "Cluster";
            this.Cluster.MaxInputLength = 1;
            this.Cluster.Name = "Cluster";
            this.Cluster.ReadOnly = true;
            this.Cluster.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Cluster.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Cluster.Width = 48;
            // 
            // Cell
            // 
            this.Cell.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Cell.FillWeight = 70F;
            this.Cell.HeaderText = "Cell";
            this.Cell.MaxInputLength = 2;
            this.Cell.Name = "Cell";
            this.Cell.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Cell.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // NumSpikes
            // 
            this.NumSpikes.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.NumSpikes.HeaderText = "# Spikes";
            this.NumSpikes.Name = "NumSpikes";
            this.NumSpikes.ReadOnly = true;
            this.NumSpikes.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.NumSpikes.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip1.Size = new System.Drawing.Size(117, 26);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.FilenameEnabledCheckBox);
            this.groupBox1.Controls.Add(this.FilenameBrowseButton);
            this.groupBox1.Controls.Add(this.FilenameTextBox);
            this.groupBox1.Location = new System.Drawing.Point(8, 160);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(155, 76);
            this.groupBox1.TabIndex = 38;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Centroids filename";
            // 
            // FilenameEnabledCheckBox
            // 
            this.FilenameEnabledCheckBox.AutoSize = true;
            this.FilenameEnabledCheckBox.Location = new System.Drawing.Point(16, 50);
            this.FilenameEnabledCheckBox.Name = "FilenameEnabledCheckBox";
            this.FilenameEnabledCheckBox.Size = new System.Drawing.Size(95, 17);
            this.FilenameEnabledCheckBox.TabIndex = 37;
            this.FilenameEnabledCheckBox.Text = "storage/reload";
            this.FilenameEnabledCheckBox.UseVisualStyleBackColor = true;
            this.FilenameEnabledCheckBox.CheckedChanged += new System.EventHandler(this.FilenameEnabledCheckBox_CheckedChanged);
            // 
            // FilenameBrowseButton
            // 
            this.FilenameBrowseButton.Location = new System.Drawing.Point(121, 46);
            this.FilenameBrowseButton.Name = "FilenameBrowseButton";
            this.FilenameBrowseButton.Size = new System.Drawing.Size(28, 22);
            this.FilenameBrowseButton.TabIndex = 36;
            this.FilenameBrowseButton.Text = "...";
            this.FilenameBrowseButton.UseVisualStyleBackColor = true;
            this.FilenameBrowseButton.Visible = false;
            this.FilenameBrowseButton.Click += new System.EventHandler(this.FilenameBrowseButton_Click);
            // 
            // FilenameTextBox
            // 
            this.FilenameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.FilenameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FilenameTextBox.Location = new System.Drawing.Point(11, 22);
            this.FilenameTextBox.Name = "FilenameTextBox";
            this.FilenameTextBox.Size = new System.Drawing.Size(126, 20);
            this.FilenameTextBox.TabIndex = 35;
            this.FilenameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilenameTextBox_KeyDown);
            this.FilenameTextBox.Leave += new System.EventHandler(this.FilenameTextBox_Leave);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.panel2);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Location = new System.Drawing.Point(169, 7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(205, 229);
            this.groupBox2.TabIndex = 39;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Mapping ";
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.ChannelComboBox);
            this.panel2.Controls.Add(this.ResetMappingButton);
            this.panel2.Location = new System.Drawing.Point(4, 166);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(197, 58);
            this.panel2.TabIndex = 42;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.ClusterDataGridView);
            this.panel1.Location = new System.Drawing.Point(4, 18);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(197, 143);
            this.panel1.TabIndex = 41;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.MinNumSpikesComboBox);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.maxDistanceTextBox);
            this.groupBox3.Controls.Add(this.ResetCentroidsButton);
            this.groupBox3.Controls.Add(this.freezeCentroidsCheckBox);
            this.groupBox3.Location = new System.Drawing.Point(8, 7);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(155, 147);
            this.groupBox3.TabIndex = 40;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Centroids";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(134, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(15, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "%";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(4, 42);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(145, 14);
            this.label4.TabIndex = 7;
            this.label4.Text = "(smaller % = more clusters)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(23, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Min # spikes";
            // 
            // MinNumSpikesComboBox
            // 
            this.MinNumSpikesComboBox.FormattingEnabled = true;
            this.MinNumSpikesComboBox.Items.AddRange(new object[] {
            "5",
            "10",
            "20",
            "100"});
            this.MinNumSpikesComboBox.Location = new System.Drawing.Point(95, 65);
            this.MinNumSpikesComboBox.Name = "MinNumSpikesComboBox";
            this.MinNumSpikesComboBox.Size = new System.Drawing.Size(35, 21);
            this.MinNumSpikesComboBox.TabIndex = 5;
            this.MinNumSpikesComboBox.SelectedIndexChanged += new System.EventHandler(this.MinNumSpikesComboBox_SelectedIndexChanged);
            this.MinNumSpikesComboBox.Leave += new System.EventHandler(this.MinNumSpikesComboBox_Leave);
            this.MinNumSpikesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MinNumSpikesComboBox_KeyDown);
            // 
            // ClusterSpikesOnlineGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(380, 268);
            this.Name = "ClusterSpikesOnlineGui";
            this.Size = new System.Drawing.Size(380, 268);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ClusterDataGridView)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The node whose settings and cluster state this panel edits; its ssLock guards settings
        /// while they are read or written here.
        /// </summary>
        private ClusterSpikesOnlineNode logic;

        /// <summary>
        /// Creates no controls and leaves logic null.
        /// </summary>
        public ClusterSpikesOnlineGui()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClusterSpikesOnlineGui"/> class.
        /// </summary>
        public ClusterSpikesOnlineGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws InvalidCastException if nodeLogic is not a ClusterSpikesOnlineNode.
            // logic must be set first because SetSettings and RepaintMappingGrid read it, and
            // InitializeComponent must run before them because they write into the controls.
            this.logic = (ClusterSpikesOnlineNode)nodeLogic;
            InitializeComponent();
            SetSettings();
            RepaintMappingGrid();
        }

        /// <summary>
        /// Disables only the radius, filename and minimum-spike controls; the freeze box, the reset
        /// buttons, the channel list and the grid stay enabled.
        /// </summary>
        protected override void DisableControls_OnGuiThread()
        {
            this.maxDistanceTextBox.Enabled = false;
            this.FilenameTextBox.Enabled = false;
            this.FilenameBrowseButton.Enabled = false;
            this.FilenameEnabledCheckBox.Enabled = false;
            this.MinNumSpikesComboBox.Enabled = false;

        }

        protected override void EnableControls_OnGuiThread()
        {
            this.maxDistanceTextBox.Enabled = true;
            this.FilenameTextBox.Enabled = true;
            this.FilenameBrowseButton.Enabled = true;
            this.FilenameEnabledCheckBox.Enabled = true;
            this.MinNumSpikesComboBox.Enabled = true;
        }

        /// <summary>
        /// Copies all settings under a single lock, so the controls show one consistent snapshot.
        /// Setting Checked fires CheckedChanged, whose handler writes the same value back and fires
        /// SettingsChanged.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (this.logic.ssLock)
            {
                this.maxDistanceTextBox.Text = this.logic.settings.MaxDistance.ToString();
                this.freezeCentroidsCheckBox.Checked = this.logic.settings.FreezeCentroids;
                this.ChannelComboBox.Text = (this.logic.settings.Channel + 1).ToString();
                this.FilenameTextBox.Text = this.logic.settings.CentroidsFilename;
                this.FilenameEnabledCheckBox.Checked = this.logic.settings.FilenameEnabled;
                this.MinNumSpikesComboBox.Text = this.logic.settings.MinNumSpikes.ToString();
            }
        }

        /// <summary>
        /// Accepts only 0 &lt; value &lt;= 100: "150", "0" or "abc" restore the stored radius. A
        /// value equal to the stored one returns inside the lock, which releases it, so nothing
        /// fires and clusters are not reset.
        /// </summary>
        private void maxDistanceTextBox_Leave(object sender, EventArgs e)
        {
            double maxDist;
            if (Double.TryParse(this.maxDistanceTextBox.Text, out maxDist) &&
                maxDist > 0 &&
                maxDist <= 100)
            {
                lock (this.logic.ssLock)
                {
                    if (this.logic.settings.MaxDistance == maxDist) return;
                    this.logic.settings.MaxDistance = maxDist;
                }
                FireSettingsChanged();
                // Clusters found under the old radius are cleared by the node's ResetClusters.
                this.logic.ResetClusters();
            }
            else
            {
                lock (this.logic.ssLock)
                {
                    this.maxDistanceTextBox.Text = this.logic.settings.MaxDistance.ToString();
                }
            }
        }

        private void maxDistanceTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the value at once; the null EventArgs is never read by the handler.
            if (e.KeyCode == Keys.Return) maxDistanceTextBox_Leave(sender, null);
        }

        /// <summary>
        /// Makes sure any changed settings take effect before returning.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            // The radius is applied only when the user has modified the text, whereas the other
            // handlers compare against the stored value themselves. EndEdit commits a pending grid
            // edit, which raises CellEndEdit.
            if (this.maxDistanceTextBox.Modified) maxDistanceTextBox_Leave(null, null);
            ChannelComboBox_Leave(null, null);
            MinNumSpikesComboBox_Leave(this, EventArgs.Empty);
            this.ClusterDataGridView.EndEdit();
            FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        private void freezeCentroidsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (this.logic.ssLock)
            {
                this.logic.settings.FreezeCentroids = this.freezeCentroidsCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Rebuilds the grid first, then keeps the channel list in step with the node's active
        /// channels.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            RepaintMappingGrid();

            int currentChannel;
            bool[] activeChannels;
            lock (this.logic.ssLock)
            {
                currentChannel = this.logic.settings.Channel;
                // The active-channel array is read under the same lock as Channel; a null array is
                // treated as all 64 channels active.
                activeChannels = this.logic.ActiveChannels_cpy;
            }
            if (activeChannels == null)
            {
                activeChannels = new bool[64];
                for (int i = 0; i < 64; i++)
                {
                    activeChannels[i] = true;
                }
            }
            lock (ChannelComboBox)
            {
                bool recompile = false;
                // Stops at the first mismatch. Example: if channel index 2 is inactive but item 3
                // is still listed, or index 5 is active but 6 is missing, the whole list is
                // rebuilt.
                for (int i = 0; i < activeChannels.Length; i++)
                {
                    if (activeChannels[i])
                    {
                        if (!ChannelComboBox.Items.Contains(i + 1))
                        {
                            recompile = true;
                            break;
                        }
                    }
                    else
                    {
                        if (ChannelComboBox.Items.Contains(i + 1))
                        {
                            recompile = true;
                            break;
                        }
                    }
                }
                if (recompile)
                {
                    ChannelComboBox.Items.Clear();
                    for (int i = 0; i < activeChannels.Length; i++)
                    {
                        // Items are added as ints, so Contains(i + 1) matches them on later calls.
                        // The designer's string items never match, so the first call always
                        // rebuilds the list.
                        if (activeChannels[i]) ChannelComboBox.Items.Add(i + 1);
                    }
                }
                // When the selected channel is no longer listed, selection moves to the first
                // active channel. Items[0] is read here, so at least one channel must be active.
                if (!ChannelComboBox.Items.Contains(currentChannel + 1))
                {
                    lock (this.logic.ssLock) 
                    {
                        this.logic.settings.Channel = (int)ChannelComboBox.Items[0] - 1;
                        currentChannel = this.logic.settings.Channel;
                    }
                    // This raises SelectedIndexChanged, which reaches ChannelComboBox_Leave; that
                    // handler finds Channel already equal and returns early.
                    ChannelComboBox.SelectedIndex = 0;
                }
            }
        }

        private void ResetMappingButton_Click(object sender, EventArgs e)
        {
            // Holds the state object's lock, not ssLock, while the mapping is reset.
            lock (this.logic.state)
            {
                this.logic.state.ClustersAllChannels.ResetMapping();
            }
            RepaintMappingGrid();
        }

        /// <summary>
        /// Builds one row per relevant cluster for the current channel and minimum spike count, so
        /// row i is relevant index i and shows cell number i + 1 by default.
        /// </summary>
        private void RepaintMappingGrid()
        {
            try
            {
                this.ClusterDataGridView.Rows.Clear();
            }
            catch
            {
                // Leaves the grid unchanged and skips the rebuild.
                return; // Pending a delete
            }

            Clusters clusters;
            lock (this.logic.ssLock)
            {
                clusters = this.logic.state.ClustersAllChannels
                            .GetRelevantClusters_cpy(this.logic.settings.Channel,
                                                     this.logic.settings.MinNumSpikes);
            }
            int numClusters = clusters.NumClusters;
            int[] mapping = clusters.GetMapping();
            for (int i = 0; i < numClusters; i++)
            {
                // Labels wrap around: with 26 labels, cluster 26 reuses the first label.
                int labelIndex = i % Magic.Display.ClusterLabels.Length;
                char label = Magic.Display.ClusterLabels[labelIndex];
                Color color;
                int mapTo;
                // There are three cases. UNMAP shows black with an empty Cell. UNCHANGED shows the
                // row's own number i + 1 and colour (i + 1) modulo the colour count. Any other
                // value shows mapping[i] + 1. Example: mapping[2] = 0 shows cell "1" in
                // LineColors[1].
                if (mapping[i] == Clusters.UNMAP)
                {
                    color = System.Drawing.Color.Black;
                    mapTo = Clusters.UNMAP;
                }
                else if (mapping[i] == Clusters.UNCHANGED)
                {
                    int colorIndex = (i + 1) % Magic.Display.LineColors.Length;
                    color = Magic.Display.LineColors[colorIndex];
                    mapTo = i + 1;
                }
                else
                {
                    color = Magic.Display.LineColors[(mapping[i] + 1) % Magic.Display.LineColors.Length];
                    mapTo = mapping[i] + 1;
                }

                this.ClusterDataGridView.Rows.Add();
                this.ClusterDataGridView.Rows[i].Cells[0].Style.BackColor = color;
                this.ClusterDataGridView.Rows[i].Cells[1].Value = label;
                this.ClusterDataGridView.Rows[i].Cells[2].Value = (mapTo == Clusters.UNMAP) ?
                                                                        "" : mapTo.ToString();
                // Column 3 shows the cluster's NumWins count.
                this.ClusterDataGridView.Rows[i].Cells[3].Value = clusters.GetCluster_ref(i).NumWins;
            }
            if (this.ClusterDataGridView.Rows.Count > 0)
            {
                // Puts focus on the Cell column of the first row so that typing edits the mapping.
                this.ClusterDataGridView.CurrentCell = this.ClusterDataGridView.Rows[0].Cells[2];
            }
        }

        /// <summary>
        /// Works on column 2 only. It validates the typed cell number and stores the mapping on the
        /// raw cluster behind the edited row.
        /// </summary>
        private void ClusterDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int numRows = this.ClusterDataGridView.Rows.Count;
            if (e.ColumnIndex != 2) return; // Trigger only on Cell column

            string toCell;
            lock (this.logic.ssLock)
            {
                toCell = this.ClusterDataGridView.Rows[e.RowIndex].Cells[2].Value == null ? null :
                            this.ClusterDataGridView.Rows[e.RowIndex].Cells[2].Value.ToString();

                int channel = this.logic.settings.Channel;
                int numClusters = this.logic.state.ClustersAllChannels.NumClusters(channel);
                // Grid rows hold relevant indices, while MappedTo is set on the raw cluster, so
                // the row is converted here.
                int rawIndex = this.logic.state.ClustersAllChannels
                                .GetClusters_ref(channel)
                                    .Relevant2Raw(e.RowIndex,
                                                  this.logic.settings.MinNumSpikes);
                int cell;
                int checkedCell;
                bool b;
                // An empty cell takes the value UNCHANGED and passes the range check through
                // checkedCell = 1.
                if (String.IsNullOrEmpty(toCell))
                {
                    cell = Clusters.UNCHANGED;
                    b = true;
                    checkedCell = 1;
                }
                else
                {
                    b = Int32.TryParse(toCell, out checkedCell);
                    cell = checkedCell;
                }
                // Accepts 1 to numRows, the number of grid rows. Example: with 5 rows, "1" to "5"
                // pass, while "6", "0" or "x"
                // restore the previous number. That number is worked out from MappedTo through
                // Raw2Relevant, plus 1.
                if (b == false || checkedCell <= 0 || checkedCell > numRows)
                {
                    int mapTo = this.logic.state.ClustersAllChannels.GetClusters_ref(channel)
                                    .GetCluster_ref(rawIndex).MappedTo;
                    int prevCell = this.logic.state.ClustersAllChannels
                                        .GetClusters_ref(channel)
                                            .Raw2Relevant(mapTo,
                                                          this.logic.settings.MinNumSpikes) + 1;
                    this.ClusterDataGridView.Rows[e.RowIndex].Cells[2].Value = prevCell;
                    return;
                }

                // Typing a row's own number maps it to itself: row 0 with "1" stores UNCHANGED.
                if (cell - 1 == e.RowIndex)
                {
                    this.logic.state.ClustersAllChannels.GetClusters_ref(channel)
                        .GetCluster_ref(rawIndex).MappedTo = Clusters.UNCHANGED;
                }
                else
                {
                    // Otherwise the 1-based number is turned into a relevant index and then a raw
                    // index. Example: "3" gives relIndexTo 2, and Relevant2Raw(2, MinNumSpikes) is
                    // stored.
                    int relIndexTo = cell - 1;
                    int rawIndexTo = this.logic.state.ClustersAllChannels
                                        .GetClusters_ref(channel)
                                            .Relevant2Raw(relIndexTo,
                                                          this.logic.settings.MinNumSpikes);
                    this.logic.state.ClustersAllChannels.GetClusters_ref(channel)
                            .GetCluster_ref(rawIndex).MappedTo = rawIndexTo;
                }
            } // lock (this.logic.ssLock)
            // Fires after the lock is released, then rebuilds the grid from the updated state.
            FireSettingsChanged();
            UpdateDisplay_OnGuiThread();
        }

        /// <summary>
        /// Only a positive integer is accepted; the 1-based text is stored as Channel - 1, and an
        /// unchanged channel returns early.
        /// </summary>
        private void ChannelComboBox_Leave(object sender, EventArgs e)
        {
            int channel;
            if (Int32.TryParse(this.ChannelComboBox.Text, out channel) && channel > 0)
            {
                lock (this.logic.ssLock)
                {
                    if (this.logic.settings.Channel == channel - 1) return;
                    this.logic.settings.Channel = channel - 1;
                }
                FireSettingsChanged();
                UpdateDisplay_OnGuiThread();
            }
            else
            {
                lock (this.logic.ssLock)
                {
                    this.ChannelComboBox.Text = (this.logic.settings.Channel + 1).ToString();
                }
            }
        }

        /// <summary>
        /// Calls the node's ResetClusters, then redraws the grid from the state that follows.
        /// </summary>
        private void ResetCentroidsButton_Click(object sender, EventArgs e)
        {
            this.logic.ResetClusters();
            RepaintMappingGrid();
        }

        private void ClusterDataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete) return;
            DeleteSelectedCell();
        }

        /// <summary>
        /// Uses the row of the first selected cell, whatever its column. It sets MappedTo to UNMAP,
        /// which the grid shows as black with an empty Cell; an empty selection does nothing.
        /// </summary>
        private void DeleteSelectedCell()
        {
            DataGridViewSelectedCellCollection selected = this.ClusterDataGridView.SelectedCells;
            if (selected.Count < 1) return;
            int relIndex = selected[0].RowIndex;
            lock (this.logic.ssLock)
            {
                int channel = this.logic.settings.Channel;
                int rawIndex = this.logic.state.ClustersAllChannels
                                .GetClusters_ref(channel)
                                    .Relevant2Raw(relIndex, this.logic.settings.MinNumSpikes);
                this.logic.state.ClustersAllChannels
                                .GetClusters_ref(channel)
                                    .GetCluster_ref(rawIndex).MappedTo = Clusters.UNMAP;
            }
            FireSettingsChanged();
            UpdateDisplay_OnGuiThread();
        }

        private void ChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing a list item takes the same path as leaving the box.
            ChannelComboBox_Leave(null, null);
        }

        private void ChannelComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return) ChannelComboBox_Leave(null, null);
        }

        /// <summary>
        /// The dialog opens in the protocol's base directory. CheckFileExists is false, so a new
        /// name can be chosen, and only the file name is kept: the directory the user picked is
        /// dropped.
        /// </summary>
        private void FilenameBrowseButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "cluster centroid files (*.csv)|*.csv";
            ofd.FilterIndex = 0;
            ofd.InitialDirectory = this.logic.ProtocolSettings.BaseDirectory;
            ofd.CheckFileExists = false;
            ofd.CheckPathExists = true;
            ofd.DefaultExt = "csv";
            ofd.Multiselect = false;
            ofd.ShowReadOnly = false;
            ofd.Title = "Cluster Centroids Filename";
            ofd.ValidateNames = true;
            ofd.RestoreDirectory = true;
            
            lock (this.logic.ssLock)
            {
                ofd.FileName = Path.GetFileName(this.logic.settings.CentroidsFilename);// Identifies current file
            }

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string filename = Path.GetFileName(ofd.FileName);
                // A newly chosen name is stored, shown in the text box, and a non-empty name ticks
                // the storage box. Ticking it raises CheckedChanged, which sets FilenameEnabled.
                if (this.FilenameTextBox.Text != filename)
                {
                    lock (this.logic.ssLock)
                    {
                        this.logic.settings.CentroidsFilename = filename;
                    }
                    FireSettingsChanged();
                    this.FilenameTextBox.Text = filename;
                    if (!String.IsNullOrEmpty(filename))
                    {
                        this.FilenameEnabledCheckBox.Enabled = true;
                        this.FilenameEnabledCheckBox.Checked = true;
                    }
                }
            }
            ofd.Dispose();
        }

        private void FilenameTextBox_DoubleClick(object sender, EventArgs e)
        {
            FilenameBrowseButton_Click(this, null);
        }

        /// <summary>
        /// Stores the tick state as FilenameEnabled under the lock, then fires SettingsChanged.
        /// </summary>
        private void FilenameEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (this.logic.ssLock)
            {
                this.logic.settings.FilenameEnabled = this.FilenameEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        private void MinNumSpikesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MinNumSpikesComboBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any positive integer is accepted, not only the listed ones. A change resets the clusters
        /// and redraws the grid, because the set of relevant clusters depends on this minimum.
        /// </summary>
        private void MinNumSpikesComboBox_Leave(object sender, EventArgs e)
        {
            int minNumSpikes;
            if (Int32.TryParse(this.MinNumSpikesComboBox.Text, out minNumSpikes) && minNumSpikes > 0)
            {
                lock (this.logic.ssLock)
                {
                    if (this.logic.settings.MinNumSpikes == minNumSpikes) return;
                    
                    this.logic.settings.MinNumSpikes = minNumSpikes;
                }
                FireSettingsChanged();
                this.logic.ResetClusters();
                UpdateDisplay_OnGuiThread();
            }
            else
            {
                lock (this.logic.ssLock)
                {
                    this.MinNumSpikesComboBox.Text = this.logic.settings.MinNumSpikes.ToString();
                }
            }
        }

        private void MinNumSpikesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return) MinNumSpikesComboBox_Leave(this, EventArgs.Empty);
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelectedCell();
        }

        /// <summary>
        /// An empty name is accepted; a name that IsValidFilenameOrEmptyString rejects restores the
        /// stored filename without firing.
        /// </summary>
        private void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string filename = this.FilenameTextBox.Text;
            if (!StringAids.IsValidFilenameOrEmptyString(filename))
            {
                lock (this.logic.ssLock)
                {
                    this.FilenameTextBox.Text = this.logic.settings.CentroidsFilename;
                }
                return;
            }

            bool changed = false;
            lock (this.logic.ssLock)
            {
                if (filename != this.logic.settings.CentroidsFilename)
                {
                    this.logic.settings.CentroidsFilename = filename;
                    changed = true;
                }
            }

            if (changed) FireSettingsChanged();
        }

        private void FilenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the filename at once.
            if (e.KeyCode == Keys.Return) FilenameTextBox_Leave(this, EventArgs.Empty);
        }
    }
}
