namespace ZenbeLor.Mobius.Nodes.Gui
{
    partial class ExtractLongSpikesGui
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.SpikeDataGridView = new System.Windows.Forms.DataGridView();
            this.Channel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PThreshold = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NThreshold = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Pre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Post = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EnabledColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.applyToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ChannelLimitComboBox = new System.Windows.Forms.ComboBox();
            this.ChannelLimitLabel = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpikeDataGridView)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.ChannelLimitLabel);
            this.contentPanel.Controls.Add(this.ChannelLimitComboBox);
            this.contentPanel.Controls.Add(this.SpikeDataGridView);
            this.contentPanel.Size = new System.Drawing.Size(265, 153);
            // 
            // SpikeDataGridView
            // 
            this.SpikeDataGridView.AllowUserToAddRows = false;
            this.SpikeDataGridView.AllowUserToDeleteRows = false;
            this.SpikeDataGridView.AllowUserToResizeRows = false;
            this.SpikeDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SpikeDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.SpikeDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SpikeDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.SpikeDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.SpikeDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SpikeDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Channel,
            this.PThreshold,
            this.NThreshold,
            this.Pre,
            this.Post,
            this.EnabledColumn});
            this.SpikeDataGridView.ContextMenuStrip = this.contextMenuStrip1;
            this.SpikeDataGridView.Location = new System.Drawing.Point(-1, 22);
            this.SpikeDataGridView.MultiSelect = false;
            this.SpikeDataGridView.Name = "SpikeDataGridView";
            this.SpikeDataGridView.RowHeadersVisible = false;
            this.SpikeDataGridView.RowTemplate.Height = 20;
            this.SpikeDataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.SpikeDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.SpikeDataGridView.ShowCellToolTips = false;
            this.SpikeDataGridView.Size = new System.Drawing.Size(265, 128);
            this.SpikeDataGridView.TabIndex = 10;
            this.SpikeDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.SpikeDataGridView_CellEndEdit);
            this.SpikeDataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.SpikeDataGridView_CellMouseDown);
            this.SpikeDataGridView.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.SpikeDataGridView_CellMouseUp);
            this.SpikeDataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SpikeDataGridView_KeyDown);
            // 
            // Channel
            // 
            this.Channel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Channel.DefaultCellStyle = dataGridViewCellStyle2;
            this.Channel.FillWeight = 74.65833F;
            this.Channel.HeaderText = "Chan";
            this.Channel.Name = "Channel";
            this.Channel.ReadOnly = true;
            this.Channel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Channel.Width = 38;
            // 
            // PThreshold
            // 
            this.PThreshold.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.PThreshold.DefaultCellStyle = dataGridViewCellStyle3;
            this.PThreshold.FillWeight = 75.40571F;
            this.PThreshold.HeaderText = "+Thresh (mV)";
            this.PThreshold.Name = "PThreshold";
            this.PThreshold.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // NThreshold
            // 
            this.NThreshold.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.NThreshold.DefaultCellStyle = dataGridViewCellStyle4;
            this.NThreshold.FillWeight = 75.62742F;
            this.NThreshold.HeaderText = "-Thresh (mV)";
            this.NThreshold.Name = "NThreshold";
            this.NThreshold.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Pre
            // 
            this.Pre.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Pre.DefaultCellStyle = dataGridViewCellStyle5;
            this.Pre.FillWeight = 61.32649F;
            this.Pre.HeaderText = "Pre (ms)";
            this.Pre.Name = "Pre";
            this.Pre.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Post
            // 
            this.Post.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Post.DefaultCellStyle = dataGridViewCellStyle6;
            this.Post.FillWeight = 61.32649F;
            this.Post.HeaderText = "Post (ms)";
            this.Post.Name = "Post";
            this.Post.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // EnabledColumn
            // 
            this.EnabledColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.EnabledColumn.FillWeight = 75F;
            this.EnabledColumn.HeaderText = "On";
            this.EnabledColumn.Name = "EnabledColumn";
            this.EnabledColumn.Width = 27;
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
            this.applyToAllToolStripMenuItem.Click += new System.EventHandler(this.ApplyToAllToolStripMenuItem_Click);
            // 
            // ChannelLimitComboBox
            // 
            this.ChannelLimitComboBox.FormattingEnabled = true;
            this.ChannelLimitComboBox.Items.AddRange(new object[] {
            "20",
            "40",
            "60",
            "80",
            "100",
            "200",
            "400"});
            this.ChannelLimitComboBox.Location = new System.Drawing.Point(126, 1);
            this.ChannelLimitComboBox.Name = "ChannelLimitComboBox";
            this.ChannelLimitComboBox.Size = new System.Drawing.Size(58, 21);
            this.ChannelLimitComboBox.TabIndex = 11;
            this.ChannelLimitComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelLimitComboBox_SelectedIndexChanged);
            this.ChannelLimitComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelLimitComboBox_KeyDown);
            this.ChannelLimitComboBox.Leave += new System.EventHandler(this.ChannelLimitComboBox_Leave);
            // 
            // ChannelLimitLabel
            // 
            this.ChannelLimitLabel.AutoSize = true;
            this.ChannelLimitLabel.Location = new System.Drawing.Point(5, 5);
            this.ChannelLimitLabel.Name = "ChannelLimitLabel";
            this.ChannelLimitLabel.Size = new System.Drawing.Size(107, 13);
            this.ChannelLimitLabel.TabIndex = 12;
            this.ChannelLimitLabel.Text = "Channel limit (spks/s)";
            // 
            // ExtractLongSpikesGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(242, 172);
            this.Name = "ExtractLongSpikesGui";
            this.Size = new System.Drawing.Size(265, 180);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpikeDataGridView)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.DataGridView SpikeDataGridView;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem applyToAllToolStripMenuItem;
        private System.Windows.Forms.Label ChannelLimitLabel;
        private System.Windows.Forms.ComboBox ChannelLimitComboBox;
        private System.Windows.Forms.DataGridViewTextBoxColumn Channel;
        private System.Windows.Forms.DataGridViewTextBoxColumn PThreshold;
        private System.Windows.Forms.DataGridViewTextBoxColumn NThreshold;
        private System.Windows.Forms.DataGridViewTextBoxColumn Pre;
        private System.Windows.Forms.DataGridViewTextBoxColumn Post;
        private System.Windows.Forms.DataGridViewCheckBoxColumn EnabledColumn;
    }
}
