namespace ZenbeLor.Mobius.Nodes.Gui
{
	partial class ExtractLongSpikesGui
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
			this.SpikeDataGridView = new System.Windows.Forms.DataGridView();
			this.Channel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.PThreshold = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.NThreshold = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Pre = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Post = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.applyToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DisableCheckBox = new System.Windows.Forms.CheckBox();
			this.contentPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.SpikeDataGridView)).BeginInit();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contentPanel
			// 
			this.contentPanel.Controls.Add(this.DisableCheckBox);
			this.contentPanel.Controls.Add(this.SpikeDataGridView);
			this.contentPanel.Size = new System.Drawing.Size(242, 145);
			// 
			// SpikeDataGridView
			// 
			this.SpikeDataGridView.AllowUserToAddRows = false;
			this.SpikeDataGridView.AllowUserToDeleteRows = false;
			this.SpikeDataGridView.AllowUserToResizeRows = false;
			this.SpikeDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.SpikeDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.SpikeDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.SpikeDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.SpikeDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.SpikeDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.SpikeDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Channel,
            this.PThreshold,
            this.NThreshold,
            this.Pre,
            this.Post});
			this.SpikeDataGridView.ContextMenuStrip = this.contextMenuStrip1;
			this.SpikeDataGridView.Location = new System.Drawing.Point(-1, 22);
			this.SpikeDataGridView.MultiSelect = false;
			this.SpikeDataGridView.Name = "SpikeDataGridView";
			this.SpikeDataGridView.RowHeadersVisible = false;
			this.SpikeDataGridView.RowTemplate.Height = 15;
			this.SpikeDataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.SpikeDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.SpikeDataGridView.ShowCellToolTips = false;
			this.SpikeDataGridView.Size = new System.Drawing.Size(242, 120);
			this.SpikeDataGridView.TabIndex = 10;
			this.SpikeDataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.SpikeDataGridView_CellMouseDown);
			this.SpikeDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.SpikeDataGridView_CellEndEdit);
			this.SpikeDataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SpikeDataGridView_KeyDown);
			// 
			// Channel
			// 
			this.Channel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.Channel.DefaultCellStyle = dataGridViewCellStyle4;
			this.Channel.FillWeight = 64.72081F;
			this.Channel.HeaderText = "Channel";
			this.Channel.Name = "Channel";
			this.Channel.ReadOnly = true;
			this.Channel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// PThreshold
			// 
			this.PThreshold.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.PThreshold.DefaultCellStyle = dataGridViewCellStyle5;
			this.PThreshold.FillWeight = 64.72081F;
			this.PThreshold.HeaderText = "+Thresh (mV)";
			this.PThreshold.Name = "PThreshold";
			this.PThreshold.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// NThreshold
			// 
			this.NThreshold.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.NThreshold.DefaultCellStyle = dataGridViewCellStyle6;
			this.NThreshold.FillWeight = 64.72081F;
			this.NThreshold.HeaderText = "-Thresh (mV)";
			this.NThreshold.Name = "NThreshold";
			this.NThreshold.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// Pre
			// 
			this.Pre.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.Pre.DefaultCellStyle = dataGridViewCellStyle7;
			this.Pre.FillWeight = 64.72081F;
			this.Pre.HeaderText = "Pre (ms)";
			this.Pre.Name = "Pre";
			this.Pre.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// Post
			// 
			this.Post.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle8.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.Post.DefaultCellStyle = dataGridViewCellStyle8;
			this.Post.FillWeight = 64.72081F;
			this.Post.HeaderText = "Post (ms)";
			this.Post.Name = "Post";
			this.Post.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.applyToAllToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.contextMenuStrip1.Size = new System.Drawing.Size(140, 26);
			// 
			// applyToAllToolStripMenuItem
			// 
			this.applyToAllToolStripMenuItem.Name = "applyToAllToolStripMenuItem";
			this.applyToAllToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
			this.applyToAllToolStripMenuItem.Text = "Apply to All";
			this.applyToAllToolStripMenuItem.Click += new System.EventHandler(this.ApplyToAllToolStripMenuItem_Click);
			// 
			// DisableCheckBox
			// 
			this.DisableCheckBox.AutoSize = true;
			this.DisableCheckBox.Location = new System.Drawing.Point(3, 3);
			this.DisableCheckBox.Name = "DisableCheckBox";
			this.DisableCheckBox.Size = new System.Drawing.Size(61, 17);
			this.DisableCheckBox.TabIndex = 11;
			this.DisableCheckBox.Text = "Disable";
			this.DisableCheckBox.UseVisualStyleBackColor = true;
			this.DisableCheckBox.CheckedChanged += new System.EventHandler(this.DisableCheckBox_CheckedChanged);
			// 
			// ExtractLongSpikesGui
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.MinimumSize = new System.Drawing.Size(242, 172);
			this.Name = "ExtractLongSpikesGui";
			this.Size = new System.Drawing.Size(242, 172);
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
		private System.Windows.Forms.DataGridViewTextBoxColumn Channel;
		private System.Windows.Forms.DataGridViewTextBoxColumn PThreshold;
		private System.Windows.Forms.DataGridViewTextBoxColumn NThreshold;
		private System.Windows.Forms.DataGridViewTextBoxColumn Pre;
		private System.Windows.Forms.DataGridViewTextBoxColumn Post;
		private System.Windows.Forms.CheckBox DisableCheckBox;
	}
}
