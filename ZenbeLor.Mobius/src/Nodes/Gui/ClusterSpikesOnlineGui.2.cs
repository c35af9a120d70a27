/*
 * Provides the settings panel for an online spike-clustering node and edits the node's settings
 * and cluster mapping directly. Each control handler checks its input, writes it into
 * logic.settings while holding logic.ssLock, and then calls FireSettingsChanged outside the lock.
 * Changing the radius or the minimum spike count also discards the clusters through ResetClusters.
 * The grid shows one row per "relevant" cluster of the selected channel, meaning clusters that
 * meet the minimum spike count. Edits made in the grid are converted between row (relevant)
 * indices and raw cluster indices with Relevant2Raw and Raw2Relevant. UpdateDisplay_OnGuiThread
 * redraws the grid and keeps the channel list matched to the node's active channels.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class ClusterSpikesOnlineGui : BaseNodeGui
    {
        /// <summary>
        /// The node logic this panel edits, set by the constructor's cast. Its settings, and the
        /// cluster state changed here, are read and written while holding logic.ssLock.
        /// </summary>
        private ZenbeLor.Mobius.Logic.ClusterSpikesOnlineNode logic;

        private System.Windows.Forms.TextBox maxDistanceTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button ResetCentroidsButton;
        private System.Windows.Forms.CheckBox freezeCentroidsCheckBox;
        /// <summary>
        /// The columns in order are 0 colour swatch, 1 cluster label, 2 editable mapping target
        /// (1-based row number), and 3 spike count. The handlers below address cells by these
        /// indices.
        /// </summary>
        private System.Windows.Forms.DataGridView ClusterDataGridView;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox ChannelComboBox;
        private System.Windows.Forms.Button ResetMappingButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox FilenameEnabledCheckBox;
        private System.Windows.Forms.Button FilenameBrowseButton;
        private System.Windows.Forms.TextBox FilenameTextBox;
        private System.Windows.Forms.Panel panel1;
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



        public ClusterSpikesOnlineGui()
        { }

        /// <summary>
        /// The cast throws if nodeLogic is not a ClusterSpikesOnlineNode. InitializeComponent must
        /// run before SetSettings and RepaintMappingGrid, because both write into controls it
        /// creates.
        /// </summary>
        public ClusterSpikesOnlineGui(ZenbeLor.Mobius.Logic.BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            logic = (ZenbeLor.Mobius.Logic.ClusterSpikesOnlineNode)nodeLogic;
            InitializeComponent();
            SetSettings();
            RepaintMappingGrid();
        }

        #region Overriden from BaseNodeGui
        /// <summary>
        /// Only the radius, filename and minimum-spike controls are disabled. The freeze checkbox,
        /// channel list, grid and both reset buttons stay usable.
        /// </summary>
        protected override void DisableControls_OnGuiThread()
        {
            maxDistanceTextBox.Enabled = false;
            FilenameTextBox.Enabled = false;
            FilenameBrowseButton.Enabled = false;
            FilenameEnabledCheckBox.Enabled = false;
            MinNumSpikesComboBox.Enabled = false;
        }
        protected override void EnableControls_OnGuiThread()
        {
            maxDistanceTextBox.Enabled = true;
            FilenameTextBox.Enabled = true;
            FilenameBrowseButton.Enabled = true;
            FilenameEnabledCheckBox.Enabled = true;
            MinNumSpikesComboBox.Enabled = true;
        }
        /// <summary>
        /// All values are copied under one lock, so the panel shows one consistent snapshot. The
        /// channel is stored 0-based and shown 1-based, so Channel 0 appears as "1". Assigning
        /// Checked can raise the CheckedChanged handlers, which lock ssLock again; Monitor locks
        /// are reentrant on the same thread.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                maxDistanceTextBox.Text             = logic.settings.MaxDistance.ToString();
                freezeCentroidsCheckBox.Checked     = logic.settings.FreezeCentroids;
                ChannelComboBox.Text                = (logic.settings.Channel + 1).ToString();
                FilenameTextBox.Text                = logic.settings.CentroidsFilename;
                FilenameEnabledCheckBox.Checked     = logic.settings.FilenameEnabled;
                MinNumSpikesComboBox.Text           = logic.settings.MinNumSpikes.ToString();
            }
        }

        /// <summary>
        /// Accepts a number in (0, 100], read as a percentage. For example, "0", "150" or "abc"
        /// restores the stored value. An unchanged value returns inside the lock with no
        /// notification and no reset. A new value is stored first, then announced, and then
        /// ResetClusters discards the existing clusters.
        /// </summary>
        private void maxDistanceTextBox_Leave(object sender, EventArgs e)
        {
            double num;
            if (double.TryParse(maxDistanceTextBox.Text, out num) && (num > 0) && (num <= 100))
            {
                lock (logic.ssLock)
                {
                    if (logic.settings.MaxDistance == num) return;
                    logic.settings.MaxDistance = num;
                }
                FireSettingsChanged();
                logic.ResetClusters();
            }
            else
            {
                lock (logic.ssLock) maxDistanceTextBox.Text = logic.settings.MaxDistance.ToString();
            }
        }

        /// <summary>
        /// Enter commits the radius without moving focus. The Leave handler ignores both of its
        /// arguments, so passing null is harmless.
        /// </summary>
        private void maxDistanceTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return) maxDistanceTextBox_Leave(sender, null);
        }

        /// <summary>
        /// Commits edits that are typed but not yet committed. The radius runs only when its text
        /// was modified. The other handlers run every time, because each one returns early when
        /// nothing changed. EndEdit commits any open grid cell, which raises CellEndEdit.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            if (maxDistanceTextBox.Modified) maxDistanceTextBox_Leave(null, null);
                                             ChannelComboBox_Leave(null, null);
                                             MinNumSpikesComboBox_Leave(this, new EventArgs());
                                             ClusterDataGridView.EndEdit();
                                             FilenameTextBox_Leave(this, new EventArgs());
        }

        /// <summary>
        /// Runs on every change of Checked, including the programmatic assignment in
        /// SetSettings_OnGuiThread.
        /// </summary>
        private void freezeCentroidsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock) logic.settings.FreezeCentroids = freezeCentroidsCheckBox.Checked;
            FireSettingsChanged();
        }

        /// <summary>
        /// Redraws the grid first, then reconciles the channel list with the channels the node
        /// reports as active.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            RepaintMappingGrid();

            int channel;
            bool[] activeChannels;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                activeChannels = logic.ActiveChannels_cpy;
            }
            // A null active-channel copy is treated as all 64 channels being active.
            if (activeChannels == null)
            {
                activeChannels = new bool[64];
                for (int j = 0; j < activeChannels.Length; j++)
                    activeChannels[j] = true;
            }

            // The channel list is changed only while holding a lock on the combo box object
            // itself.
            lock (ChannelComboBox)
            {
                // De we need to change channel lists?
                bool needtochange = false;
                // Rebuilding is needed when an inactive channel is listed or an active one is
                // missing. The designer fills the list with strings, and Contains with a boxed int
                // never matches a string. So the first pass finds every active channel missing and
                // rebuilds the list with int items; after that the comparisons match.
                for (int i = 0; i < activeChannels.Length; i++)
                {
                    if (!activeChannels[i])
                    {
                        if (!ChannelComboBox.Items.Contains(i + 1))
                            continue;
                        else
                        {
                            needtochange = true;
                            break;
                        }
                    }
                    else
                    {
                        if (!ChannelComboBox.Items.Contains(i + 1))
                        {
                            needtochange = true;
                            break;
                        }
                    }
                }
                if (needtochange)
                {
                    // Clear out?
                    ChannelComboBox.Items.Clear();
                    // Example: if channel index 2 is inactive, the list becomes 1, 2, 4, 5, and so
                    // on.
                    for (int i = 0; i < activeChannels.Length; i++)
                        if (activeChannels[i])
                            ChannelComboBox.Items.Add(i + 1);
                }

                // Is our channel still within the list?
                if (!ChannelComboBox.Items.Contains(channel + 1))
                {
                    // Our currently selected channel has been de-activated!
                    lock (logic.ssLock)
                    {
                        // Falls back to the first listed channel. If Channel was 2 and channel 3
                        // disappeared, Channel becomes 0 when 1 is first. Setting SelectedIndex
                        // afterwards raises SelectedIndexChanged, and ChannelComboBox_Leave then
                        // returns early because the setting already matches.
                        logic.settings.Channel = (int)ChannelComboBox.Items[0] - 1;
                        channel = logic.settings.Channel;
                    }
                    ChannelComboBox.SelectedIndex = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// This resets the mapping while holding logic.state, not ssLock. No settings-changed
        /// notification is fired.
        /// </summary>
        private void ResetMappingButton_Click(object sender, EventArgs e)
        {
            lock (logic.state) logic.state.ClustersAllChannels.ResetMapping();
            RepaintMappingGrid();
        }

        /// <summary>
        /// Fills one row per relevant cluster of the selected channel, where the row index equals
        /// the relevant index. If clearing the rows throws, the method returns and leaves the old
        /// rows in place.
        /// </summary>
        private void RepaintMappingGrid()
        {
            try { ClusterDataGridView.Rows.Clear(); } catch { return; }

            ZenbeLor.Mobius.Logic.Clusters clusters;
            // Takes a copy under the lock, so the loop below can read it without holding ssLock.
            lock (logic.ssLock)
                clusters = logic.state.ClustersAllChannels.GetRelevantClusters_cpy(logic.settings.Channel, logic.settings.MinNumSpikes);

            // Iterate over clusters, adding a row for each one
            int N = clusters.NumClusters;
            int[] mapping = clusters.GetMapping();
            for (int i = 0; i < N; i++)
            {
                // Labels repeat once there are more clusters than label characters.
                int labelIndex = i % ZenbeLor.Mobius.Logic.Magic.Display.ClusterLabels.Length;
                char label = ZenbeLor.Mobius.Logic.Magic.Display.ClusterLabels[labelIndex];
                System.Drawing.Color color;
                int mapTo;
                // Mapping codes: -2 means no target (black swatch, empty cell), -1 means mapped to
                // itself, and any other value is a target index. Example: row 2 mapped to 0 shows
                // "1" and the colour LineColors[1 % length], the same colour row 0 gets when it
                // maps to itself.
                if (mapping[i] == -2) // mapped to none
                {
                    color = System.Drawing.Color.Black;
                    mapTo = -2;
                }
                else if (mapping[i] == -1) // mapped to self
                {
                    int index = (i + 1) % ZenbeLor.Mobius.Logic.Magic.Display.LineColors.Length;
                    color = ZenbeLor.Mobius.Logic.Magic.Display.LineColors[index];
                    mapTo = i + 1;
                }
                else // mapped to another cluster
                {
                    color = ZenbeLor.Mobius.Logic.Magic.Display.LineColors[(mapping[i] + 1) % ZenbeLor.Mobius.Logic.Magic.Display.LineColors.Length];
                    mapTo = mapping[i] + 1;
                }

                ClusterDataGridView.Rows.Add();
                ClusterDataGridView.Rows[i].Cells[0].Style.BackColor = color;
                ClusterDataGridView.Rows[i].Cells[1].Value = label;
                ClusterDataGridView.Rows[i].Cells[2].Value = (mapTo == -2) ? "" : mapTo.ToString();
                ClusterDataGridView.Rows[i].Cells[3].Value = clusters.GetCluster_ref(i).NumWins;
            }

            // Setup cell to edit
            if (ClusterDataGridView.Rows.Count > 0)
                ClusterDataGridView.CurrentCell = ClusterDataGridView.Rows[0].Cells[2];
        }

        /// <summary>
        /// Only edits to the mapping column count. Under ssLock, the typed 1-based row number
        /// becomes a raw cluster index, and that index is stored in the edited cluster's MappedTo.
        /// </summary>
        private void ClusterDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != 2) return; // Only do anything when we edit
                                            // the mapped to values

            // What did they enter?
            string tmp;
            int channel, numclusters, rawindex;
            int mapTo;
            lock (logic.ssLock)
            {
                tmp = (ClusterDataGridView.Rows[e.RowIndex].Cells[2].Value == null) ? null : ClusterDataGridView.Rows[e.RowIndex].Cells[2].Value.ToString();
                channel = logic.settings.Channel;
                numclusters = logic.state.ClustersAllChannels.GetRelevantClusters_cpy(channel, logic.settings.MinNumSpikes).NumClusters;
                // Converts the edited row, which is a relevant index, to the cluster's raw index
                // so that the right cluster is changed.
                rawindex = logic.state.ClustersAllChannels.GetClusters_ref(channel).Relevant2Raw(e.RowIndex, logic.settings.MinNumSpikes);

                bool blank;
                int num;
                // An empty cell passes the range check below with num set to 1, and carries mapTo
                // as -1 into the mapping step.
                if (string.IsNullOrEmpty(tmp))
                {
                    mapTo = -1;
                    blank = true;
                    num = 1;
                }
                else
                {
                    // Here "blank" holds whether parsing succeeded.
                    blank = int.TryParse(tmp, out num);
                    mapTo = num;
                }

                // Was it a valid value?
                if ((!blank) || (num <= 0) || (num > numclusters))
                {
                    // No, so let's just reset it by using our mapping
                    // but note that we have to skip over our own cluster
                    // and handle the special case of mapped to self

                    int mappedindex = logic.state.ClustersAllChannels.GetClusters_ref(channel).GetCluster_ref(rawindex).MappedTo;
                    // Rejected input is undone by turning the stored raw target back into a row
                    // index plus one. Example: with 3 relevant clusters, entering "0", "4" or "x"
                    // restores the current target.
                    int mapindex = logic.state.ClustersAllChannels.GetClusters_ref(channel).Raw2Relevant(mappedindex, logic.settings.MinNumSpikes) + 1;
                    ClusterDataGridView.Rows[e.RowIndex].Cells[2].Value = mapindex;
                    return;
                }

                // Valid value, so let's change the mapping
                if (mapTo - 1 == e.RowIndex)
                {
                    // Map to self
                    logic.state.ClustersAllChannels.GetClusters_ref(channel).GetCluster_ref(rawindex).MappedTo = -1;
                }
                else
                {
                    // Map to the selected cluster
                    int relindex = mapTo - 1; // account for 0-based indexing
                    // A different row is converted from 1-based to relevant to raw. For example,
                    // entering "3" stores the raw index of the third row's cluster.
                    int rawmapindex = logic.state.ClustersAllChannels.GetClusters_ref(channel).Relevant2Raw(relindex, logic.settings.MinNumSpikes);
                    logic.state.ClustersAllChannels.GetClusters_ref(channel).GetCluster_ref(rawindex).MappedTo = rawmapindex;
                }
            }
            FireSettingsChanged();
            // Redraws the grid so that the new target's number and colour appear.
            UpdateDisplay_OnGuiThread();
        }

        /// <summary>
        /// Accepts any positive integer and stores it 0-based, so "5" becomes Channel 4. An
        /// unchanged channel returns early. A number that is not listed, such as 99, is stored, and
        /// then UpdateDisplay_OnGuiThread replaces it with the first listed channel.
        /// </summary>
        private void ChannelComboBox_Leave(object sender, EventArgs e)
        {
            int num;
            if (Int32.TryParse(ChannelComboBox.Text, out num) && (num > 0))
            {
                lock (logic.ssLock)
                {
                    if (logic.settings.Channel == num - 1) return;
                    logic.settings.Channel = num - 1;
                }
                FireSettingsChanged();
                UpdateDisplay_OnGuiThread();
            }
            else
            {
                lock (logic.ssLock) ChannelComboBox.Text = (logic.settings.Channel + 1).ToString();
            }
        }

        /// <summary>
        /// Discards the clusters without firing a settings-changed notification, then redraws.
        /// </summary>
        private void ResetCentroidsButton_Click(object sender, EventArgs e)
        {
            logic.ResetClusters();
            RepaintMappingGrid();
        }

        private void ClusterDataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // If they hit the "delete" key, we delete the currently
            // selected cluster for the currently selected channel
            if (e.KeyCode != Keys.Delete) return;
            DeleteSelectedCell();
        }

        /// <summary>
        /// With MultiSelect off, at most one cell is selected, and its row can be in any column.
        /// Setting MappedTo to -2 makes the redraw show the row black with an empty target.
        /// </summary>
        private void DeleteSelectedCell()
        {
            DataGridViewSelectedCellCollection cells = ClusterDataGridView.SelectedCells;
            if (cells.Count < 1) return;

            int rowIndex = cells[0].RowIndex;

            // Figure out "raw" index for this cluster
            int channel;
            int rawindex;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                // Converts the row to a raw index before marking the cluster, because rows list
                // only relevant clusters.
                rawindex = logic.state.ClustersAllChannels.GetClusters_ref(channel).Relevant2Raw(rowIndex, logic.settings.MinNumSpikes);

                // Mark the cluster for deletion
                logic.state.ClustersAllChannels.GetClusters_ref(channel).GetCluster_ref(rawindex).MappedTo = -2;
            }
            FireSettingsChanged();
            UpdateDisplay_OnGuiThread();
        }

        /// <summary>
        /// List selections go through the same checks as typed text.
        /// </summary>
        private void ChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChannelComboBox_Leave(null, null);
        }

        private void ChannelComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            ChannelComboBox_Leave(null, null);
        }

        /// <summary>
        /// The designer hides this button, so double-clicking the filename box is the way to reach
        /// this dialog. CheckFileExists is off, so a new file name can be chosen. Only the file
        /// name is kept and the chosen directory is dropped. A changed name also checks the storage
        /// box, which raises its CheckedChanged handler and fires a second notification.
        /// </summary>
        private void FilenameBrowseButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "cluster centroid files (*.csv)|*.csv";
            ofd.FilterIndex = 0;
            ofd.InitialDirectory = logic.ProtocolSettings.BaseDirectory;
            ofd.CheckFileExists = false; // to allow non-existant files
            ofd.CheckPathExists = true;
            ofd.DefaultExt = "csv";
            ofd.Multiselect = false;
            ofd.ShowReadOnly = false;
            ofd.Title = "Cluster Centroids Filename";
            ofd.ValidateNames = true;
            ofd.RestoreDirectory = true;
            // Prefills the dialog with the stored name without its directory.
            lock (logic.ssLock) ofd.FileName = Path.GetFileName(logic.settings.CentroidsFilename);

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string fn = Path.GetFileName(ofd.FileName);
                if (FilenameTextBox.Text != fn)
                {
                    lock (logic.ssLock) logic.settings.CentroidsFilename = fn;
                    FireSettingsChanged();
                    FilenameTextBox.Text = fn;
                    if (!string.IsNullOrEmpty(fn))
                    {
                        FilenameEnabledCheckBox.Enabled = true;
                        FilenameEnabledCheckBox.Checked = true;
                    }
                }
            }
            ofd.Dispose();
        }

        /// <summary>
        /// This is the only way into the browse dialog while the button stays hidden.
        /// </summary>
        private void FilenameTextBox_DoubleClick(object sender, EventArgs e)
        {
            FilenameBrowseButton_Click(this, null);
        }

        /// <summary>
        /// Runs on user clicks and on programmatic changes, including the one made by the browse
        /// dialog.
        /// </summary>
        private void FilenameEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock) logic.settings.FilenameEnabled = FilenameEnabledCheckBox.Checked;
            FireSettingsChanged();
        }

        private void MinNumSpikesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MinNumSpikesComboBox_Leave(this, new EventArgs());
        }

        /// <summary>
        /// Accepts a positive integer, for example "20". A new value resets the clusters and
        /// redraws through UpdateDisplay_OnGuiThread. The set of relevant clusters, and so every
        /// row-to-raw conversion, depends on this value.
        /// </summary>
        private void MinNumSpikesComboBox_Leave(object sender, EventArgs e)
        {
            int num;
            if (Int32.TryParse(MinNumSpikesComboBox.Text, out num) && (num > 0))
            {
                lock (logic.ssLock)
                {
                    if (logic.settings.MinNumSpikes == num) return;
                    logic.settings.MinNumSpikes = num;
                }
                FireSettingsChanged();
                logic.ResetClusters();
                UpdateDisplay_OnGuiThread();
            }
            else
            {
                // Restores the stored count when the text is not a positive integer.
                lock (logic.ssLock) MinNumSpikesComboBox.Text = logic.settings.MinNumSpikes.ToString();
            }
        }

        private void MinNumSpikesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                MinNumSpikesComboBox_Leave(this, new EventArgs());
        }

        /// <summary>
        /// Deletes based on the current cell selection, the same as pressing the Delete key.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelectedCell();
        }

        /// <summary>
        /// An empty name counts as valid here. Invalid text brings back the stored name. A
        /// notification fires only when the name actually changed. Unlike the browse dialog, this
        /// handler leaves the storage checkbox alone.
        /// </summary>
        private void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string fn = FilenameTextBox.Text;
            if (!ZenbeLor.Mobius.Logic.Tools.StringAids.IsValidFilenameOrEmptyString(fn))
            {
                // Invalid filename
                lock (logic.ssLock) FilenameTextBox.Text = logic.settings.CentroidsFilename;
            }
            else
            {
                bool changed = false;
                lock (logic.ssLock)
                {
                    if (fn != logic.settings.CentroidsFilename)
                    {
                        logic.settings.CentroidsFilename = fn;
                        changed = true;
                    }
                }
                if (changed) FireSettingsChanged();
            }
        }

        private void FilenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return) FilenameTextBox_Leave(this, new EventArgs());
        }

        /// <summary>
        /// Builds the controls and wires their handlers. The channel list is filled with strings
        /// "1" to "64", and UpdateDisplay_OnGuiThread later replaces them with ints. The mapping
        /// column's MaxInputLength of 2 limits typed targets to two digits. The browse button
        /// starts hidden. The controls are placed into contentPanel, which this class inherits from
        /// BaseNodeGui.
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
            this.maxDistanceTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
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
            this.ClusterDataGridView.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.ClusterDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.ClusterDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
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
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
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
            this.panel2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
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
            this.panel1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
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
            this.label4.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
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
    }
}
