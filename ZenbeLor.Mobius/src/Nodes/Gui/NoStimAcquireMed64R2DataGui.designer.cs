namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
    partial class NoStimAcquireMed64R2DataGui
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SessionDurationGroupBox = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.NumTracesComboBox = new System.Windows.Forms.ComboBox();
            this.label24 = new System.Windows.Forms.Label();
            this.IntervalEveryHoursComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.IntervalEverySecondsComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.DurationSecondsComboBox = new System.Windows.Forms.ComboBox();
            this.IntervalEveryMinutesComboBox = new System.Windows.Forms.ComboBox();
            this.DurationMinutesComboBox = new System.Windows.Forms.ComboBox();
            this.DurationHoursComboBox = new System.Windows.Forms.ComboBox();
            this.AcqTraceNumberLabel = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.AcqTraceDurationLabel = new System.Windows.Forms.Label();
            this.GeneralGroupBox = new System.Windows.Forms.GroupBox();
            this.label18 = new System.Windows.Forms.Label();
            this.PreCheckBox = new System.Windows.Forms.CheckBox();
            this.LoopCheckBox = new System.Windows.Forms.CheckBox();
            this.HighCutComboBox = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.ActiveChannelsBrowseButton = new System.Windows.Forms.Button();
            this.label17 = new System.Windows.Forms.Label();
            this.ActiveChannelsTextBox = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.GainComboBox = new System.Windows.Forms.ComboBox();
            this.LowCutLabel = new System.Windows.Forms.Label();
            this.LowCutComboBox = new System.Windows.Forms.ComboBox();
            this.StimGroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.StimControlsPanel = new System.Windows.Forms.Panel();
            this.StimChannelDialogButton = new System.Windows.Forms.Button();
            this.label16 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.StimChannelComboBox = new System.Windows.Forms.ComboBox();
            this.AutoIncrementCheckBox = new System.Windows.Forms.CheckBox();
            this.MinusButton = new System.Windows.Forms.Button();
            this.PlusButton = new System.Windows.Forms.Button();
            this.OneRepDurationLabel = new System.Windows.Forms.Label();
            this.StimulatorComboBox = new System.Windows.Forms.ComboBox();
            this.StimRepetitionsLabel = new System.Windows.Forms.Label();
            this.StimulatorEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.StimPatternEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.IncrementComboBox = new System.Windows.Forms.ComboBox();
            this.StimRepetitionsComboBox = new System.Windows.Forms.ComboBox();
            this.AmplitudeIncrementLabel1 = new System.Windows.Forms.Label();
            this.TotalDurationLabel = new System.Windows.Forms.Label();
            this.ContinuousCheckBox = new System.Windows.Forms.CheckBox();
            this.StimWaveformParamsGridView = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.StimGridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.DeleteRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertAboveSelectedRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.clearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StimPanel = new System.Windows.Forms.Panel();
            this.StimChartPanel = new System.Windows.Forms.Panel();
            this.StimScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis2 = new NationalInstruments.UI.XAxis();
            this.yAxis2 = new NationalInstruments.UI.YAxis();
            this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            this.scatterPlot3 = new NationalInstruments.UI.ScatterPlot();
            this.scatterPlot4 = new NationalInstruments.UI.ScatterPlot();
            this.LegendPanel = new System.Windows.Forms.Panel();
            this.labelV1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Legendlabel = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.labelF2 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.labelV2 = new System.Windows.Forms.Label();
            this.labelF1 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage8 = new System.Windows.Forms.TabPage();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.FilenameTextBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.StorageEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.OutTraceNumberLabel = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.OutTraceDurationLabel = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.AcquireToolTip = new System.Windows.Forms.ToolTip(this.components);
            contentPanel.SuspendLayout();
            this.SessionDurationGroupBox.SuspendLayout();
            this.GeneralGroupBox.SuspendLayout();
            this.StimGroupBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.StimControlsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StimWaveformParamsGridView)).BeginInit();
            this.StimGridContextMenuStrip.SuspendLayout();
            this.StimPanel.SuspendLayout();
            this.StimChartPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StimScatterGraph)).BeginInit();
            this.LegendPanel.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            contentPanel.Controls.Add(this.groupBox1);
            contentPanel.Controls.Add(this.groupBox3);
            contentPanel.Controls.Add(this.groupBox2);
            contentPanel.Controls.Add(this.GeneralGroupBox);
            contentPanel.Controls.Add(this.StimGroupBox);
            contentPanel.Controls.Add(this.SessionDurationGroupBox);
            contentPanel.Size = new System.Drawing.Size(461, 261);
            // 
            // SessionDurationGroupBox
            // 
            this.SessionDurationGroupBox.Controls.Add(this.label8);
            this.SessionDurationGroupBox.Controls.Add(this.label5);
            this.SessionDurationGroupBox.Controls.Add(this.label1);
            this.SessionDurationGroupBox.Controls.Add(this.NumTracesComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.label24);
            this.SessionDurationGroupBox.Controls.Add(this.IntervalEveryHoursComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.label4);
            this.SessionDurationGroupBox.Controls.Add(this.label9);
            this.SessionDurationGroupBox.Controls.Add(this.label3);
            this.SessionDurationGroupBox.Controls.Add(this.IntervalEverySecondsComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.label2);
            this.SessionDurationGroupBox.Controls.Add(this.label7);
            this.SessionDurationGroupBox.Controls.Add(this.DurationSecondsComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.IntervalEveryMinutesComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.DurationMinutesComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.DurationHoursComboBox);
            this.SessionDurationGroupBox.Location = new System.Drawing.Point(6, 71);
            this.SessionDurationGroupBox.Name = "SessionDurationGroupBox";
            this.SessionDurationGroupBox.Size = new System.Drawing.Size(217, 184);
            this.SessionDurationGroupBox.TabIndex = 31;
            this.SessionDurationGroupBox.TabStop = false;
            this.SessionDurationGroupBox.Text = "Timing";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(27, 61);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(76, 13);
            this.label8.TabIndex = 42;
            this.label8.Text = "Trace duration";
            this.AcquireToolTip.SetToolTip(this.label8, "Length of each acquired trace");
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(27, 118);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 13);
            this.label5.TabIndex = 40;
            this.label5.Text = "Trace interval";
            this.AcquireToolTip.SetToolTip(this.label5, "The time between the start of each acquired trace");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 38;
            this.label1.Text = "# Traces";
            this.AcquireToolTip.SetToolTip(this.label1, "Number of traces to acquire");
            // 
            // NumTracesComboBox
            // 
            this.NumTracesComboBox.FormattingEnabled = true;
            this.NumTracesComboBox.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "100",
            "1000",
            "10000"});
            this.NumTracesComboBox.Location = new System.Drawing.Point(30, 32);
            this.NumTracesComboBox.Name = "NumTracesComboBox";
            this.NumTracesComboBox.Size = new System.Drawing.Size(100, 21);
            this.NumTracesComboBox.TabIndex = 37;
            this.NumTracesComboBox.SelectedIndexChanged += new System.EventHandler(this.NumTracesComboBox_SelectedIndexChanged);
            this.NumTracesComboBox.Leave += new System.EventHandler(this.NumTracesComboBox_Leave);
            this.NumTracesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumTracesComboBox_KeyDown);
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(27, 131);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(35, 13);
            this.label24.TabIndex = 36;
            this.label24.Text = "Hours";
            // 
            // IntervalEveryHoursComboBox
            // 
            this.IntervalEveryHoursComboBox.FormattingEnabled = true;
            this.IntervalEveryHoursComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2"});
            this.IntervalEveryHoursComboBox.Location = new System.Drawing.Point(28, 147);
            this.IntervalEveryHoursComboBox.Name = "IntervalEveryHoursComboBox";
            this.IntervalEveryHoursComboBox.Size = new System.Drawing.Size(50, 21);
            this.IntervalEveryHoursComboBox.TabIndex = 35;
            this.IntervalEveryHoursComboBox.SelectedIndexChanged += new System.EventHandler(this.IntervalEveryHoursComboBox_SelectedIndexChanged);
            this.IntervalEveryHoursComboBox.Leave += new System.EventHandler(this.IntervalEveryHoursComboBox_Leave);
            this.IntervalEveryHoursComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IntervalEveryHoursComboBox_KeyDown);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(134, 75);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 24;
            this.label4.Text = "Sec";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(134, 131);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(26, 13);
            this.label9.TabIndex = 32;
            this.label9.Text = "Sec";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(83, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(24, 13);
            this.label3.TabIndex = 23;
            this.label3.Text = "Min";
            // 
            // IntervalEverySecondsComboBox
            // 
            this.IntervalEverySecondsComboBox.FormattingEnabled = true;
            this.IntervalEverySecondsComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.IntervalEverySecondsComboBox.Location = new System.Drawing.Point(139, 147);
            this.IntervalEverySecondsComboBox.Name = "IntervalEverySecondsComboBox";
            this.IntervalEverySecondsComboBox.Size = new System.Drawing.Size(50, 21);
            this.IntervalEverySecondsComboBox.TabIndex = 31;
            this.IntervalEverySecondsComboBox.SelectedIndexChanged += new System.EventHandler(this.IntervalEverySecondsComboBox_SelectedIndexChanged);
            this.IntervalEverySecondsComboBox.Leave += new System.EventHandler(this.IntervalEverySecondsComboBox_Leave);
            this.IntervalEverySecondsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IntervalEverySecondsComboBox_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(27, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "Hours";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(82, 131);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(24, 13);
            this.label7.TabIndex = 28;
            this.label7.Text = "Min";
            // 
            // DurationSecondsComboBox
            // 
            this.DurationSecondsComboBox.FormattingEnabled = true;
            this.DurationSecondsComboBox.Items.AddRange(new object[] {
            "0",
            "0.5",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.DurationSecondsComboBox.Location = new System.Drawing.Point(139, 90);
            this.DurationSecondsComboBox.Name = "DurationSecondsComboBox";
            this.DurationSecondsComboBox.Size = new System.Drawing.Size(50, 21);
            this.DurationSecondsComboBox.TabIndex = 21;
            this.DurationSecondsComboBox.SelectedIndexChanged += new System.EventHandler(this.DurationSecondsComboBox_SelectedIndexChanged);
            this.DurationSecondsComboBox.Leave += new System.EventHandler(this.DurationSecondsComboBox_Leave);
            this.DurationSecondsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DurationSecondsComboBox_KeyDown);
            // 
            // IntervalEveryMinutesComboBox
            // 
            this.IntervalEveryMinutesComboBox.FormattingEnabled = true;
            this.IntervalEveryMinutesComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.IntervalEveryMinutesComboBox.Location = new System.Drawing.Point(84, 147);
            this.IntervalEveryMinutesComboBox.Name = "IntervalEveryMinutesComboBox";
            this.IntervalEveryMinutesComboBox.Size = new System.Drawing.Size(50, 21);
            this.IntervalEveryMinutesComboBox.TabIndex = 27;
            this.IntervalEveryMinutesComboBox.SelectedIndexChanged += new System.EventHandler(this.IntervalEveryMinutesComboBox_SelectedIndexChanged);
            this.IntervalEveryMinutesComboBox.Leave += new System.EventHandler(this.IntervalEveryMinutesComboBox_Leave);
            this.IntervalEveryMinutesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IntervalEveryMinutesComboBox_KeyDown);
            // 
            // DurationMinutesComboBox
            // 
            this.DurationMinutesComboBox.FormattingEnabled = true;
            this.DurationMinutesComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.DurationMinutesComboBox.Location = new System.Drawing.Point(84, 90);
            this.DurationMinutesComboBox.Name = "DurationMinutesComboBox";
            this.DurationMinutesComboBox.Size = new System.Drawing.Size(50, 21);
            this.DurationMinutesComboBox.TabIndex = 20;
            this.DurationMinutesComboBox.SelectedIndexChanged += new System.EventHandler(this.DurationMinutesComboBox_SelectedIndexChanged);
            this.DurationMinutesComboBox.Leave += new System.EventHandler(this.DurationMinutesComboBox_Leave);
            this.DurationMinutesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DurationMinutesComboBox_KeyDown);
            // 
            // DurationHoursComboBox
            // 
            this.DurationHoursComboBox.FormattingEnabled = true;
            this.DurationHoursComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2"});
            this.DurationHoursComboBox.Location = new System.Drawing.Point(28, 90);
            this.DurationHoursComboBox.Name = "DurationHoursComboBox";
            this.DurationHoursComboBox.Size = new System.Drawing.Size(50, 21);
            this.DurationHoursComboBox.TabIndex = 19;
            this.DurationHoursComboBox.SelectedIndexChanged += new System.EventHandler(this.DurationHoursComboBox_SelectedIndexChanged);
            this.DurationHoursComboBox.Leave += new System.EventHandler(this.DurationHoursComboBox_Leave);
            this.DurationHoursComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DurationHoursComboBox_KeyDown);
            // 
            // AcqTraceNumberLabel
            // 
            this.AcqTraceNumberLabel.AutoSize = true;
            this.AcqTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcqTraceNumberLabel.Location = new System.Drawing.Point(18, 36);
            this.AcqTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            this.AcqTraceNumberLabel.Name = "AcqTraceNumberLabel";
            this.AcqTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            this.AcqTraceNumberLabel.TabIndex = 44;
            this.AcqTraceNumberLabel.Text = "1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(18, 21);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(45, 13);
            this.label10.TabIndex = 43;
            this.label10.Text = "Trace #";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(80, 21);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(124, 13);
            this.label6.TabIndex = 41;
            this.label6.Text = "Trace duration remaining";
            // 
            // AcqTraceDurationLabel
            // 
            this.AcqTraceDurationLabel.AutoSize = true;
            this.AcqTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcqTraceDurationLabel.Location = new System.Drawing.Point(81, 36);
            this.AcqTraceDurationLabel.Margin = new System.Windows.Forms.Padding(0);
            this.AcqTraceDurationLabel.Name = "AcqTraceDurationLabel";
            this.AcqTraceDurationLabel.Size = new System.Drawing.Size(69, 20);
            this.AcqTraceDurationLabel.TabIndex = 39;
            this.AcqTraceDurationLabel.Text = "0:00:00";
            // 
            // GeneralGroupBox
            // 
            this.GeneralGroupBox.Controls.Add(this.label18);
            this.GeneralGroupBox.Controls.Add(this.PreCheckBox);
            this.GeneralGroupBox.Controls.Add(this.LoopCheckBox);
            this.GeneralGroupBox.Controls.Add(this.HighCutComboBox);
            this.GeneralGroupBox.Controls.Add(this.label11);
            this.GeneralGroupBox.Controls.Add(this.ActiveChannelsBrowseButton);
            this.GeneralGroupBox.Controls.Add(this.label17);
            this.GeneralGroupBox.Controls.Add(this.ActiveChannelsTextBox);
            this.GeneralGroupBox.Controls.Add(this.label14);
            this.GeneralGroupBox.Controls.Add(this.GainComboBox);
            this.GeneralGroupBox.Controls.Add(this.LowCutLabel);
            this.GeneralGroupBox.Controls.Add(this.LowCutComboBox);
            this.GeneralGroupBox.Location = new System.Drawing.Point(229, 71);
            this.GeneralGroupBox.Name = "GeneralGroupBox";
            this.GeneralGroupBox.Size = new System.Drawing.Size(224, 107);
            this.GeneralGroupBox.TabIndex = 33;
            this.GeneralGroupBox.TabStop = false;
            this.GeneralGroupBox.Text = "Hardware";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(212, 50);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(43, 26);
            this.label18.TabIndex = 65;
            this.label18.Text = "Using\r\nPreamp";
            this.label18.Visible = false;
            // 
            // PreCheckBox
            // 
            this.PreCheckBox.AutoSize = true;
            this.PreCheckBox.Checked = true;
            this.PreCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.PreCheckBox.Location = new System.Drawing.Point(218, 83);
            this.PreCheckBox.Name = "PreCheckBox";
            this.PreCheckBox.Size = new System.Drawing.Size(15, 14);
            this.PreCheckBox.TabIndex = 64;
            this.PreCheckBox.UseVisualStyleBackColor = true;
            this.PreCheckBox.Visible = false;
            this.PreCheckBox.CheckedChanged += new System.EventHandler(this.PreCheckBox_CheckedChanged);
            // 
            // LoopCheckBox
            // 
            this.LoopCheckBox.AutoSize = true;
            this.LoopCheckBox.Location = new System.Drawing.Point(217, 15);
            this.LoopCheckBox.Name = "LoopCheckBox";
            this.LoopCheckBox.Size = new System.Drawing.Size(46, 17);
            this.LoopCheckBox.TabIndex = 63;
            this.LoopCheckBox.Text = "loop";
            this.LoopCheckBox.UseVisualStyleBackColor = true;
            this.LoopCheckBox.Visible = false;
            this.LoopCheckBox.CheckedChanged += new System.EventHandler(this.LoopCheckBox_CheckedChanged);
            // 
            // HighCutComboBox
            // 
            this.HighCutComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HighCutComboBox.Items.AddRange(new object[] {
            "1000",
            "2500",
            "5000",
            "7500",
            "10000"});
            this.HighCutComboBox.Location = new System.Drawing.Point(121, 78);
            this.HighCutComboBox.Name = "HighCutComboBox";
            this.HighCutComboBox.Size = new System.Drawing.Size(80, 21);
            this.HighCutComboBox.TabIndex = 62;
            this.HighCutComboBox.SelectedIndexChanged += new System.EventHandler(this.HighCutComboBox_SelectedIndexChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(119, 61);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(90, 13);
            this.label11.TabIndex = 61;
            this.label11.Text = "High cut freq (Hz)";
            // 
            // ActiveChannelsBrowseButton
            // 
            this.ActiveChannelsBrowseButton.Location = new System.Drawing.Point(75, 77);
            this.ActiveChannelsBrowseButton.Name = "ActiveChannelsBrowseButton";
            this.ActiveChannelsBrowseButton.Size = new System.Drawing.Size(26, 21);
            this.ActiveChannelsBrowseButton.TabIndex = 60;
            this.ActiveChannelsBrowseButton.Text = "...";
            this.ActiveChannelsBrowseButton.UseVisualStyleBackColor = true;
            this.ActiveChannelsBrowseButton.Click += new System.EventHandler(this.ActiveChannelsBrowseButton_Click);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(15, 59);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(51, 13);
            this.label17.TabIndex = 35;
            this.label17.Text = "Channels";
            // 
            // ActiveChannelsTextBox
            // 
            this.ActiveChannelsTextBox.Location = new System.Drawing.Point(13, 77);
            this.ActiveChannelsTextBox.Name = "ActiveChannelsTextBox";
            this.ActiveChannelsTextBox.Size = new System.Drawing.Size(53, 20);
            this.ActiveChannelsTextBox.TabIndex = 34;
            this.ActiveChannelsTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ActiveChannelsTextBox_KeyDown);
            this.ActiveChannelsTextBox.Leave += new System.EventHandler(this.ActiveChannelsTextBox_Leave);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(13, 17);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(90, 13);
            this.label14.TabIndex = 32;
            this.label14.Text = "Input Range (mV)";
            // 
            // GainComboBox
            // 
            this.GainComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GainComboBox.FormattingEnabled = true;
            this.GainComboBox.Items.AddRange(new object[] {
            "2.3",
            "2.9",
            "5.0",
            "12.5",
            "25.0"});
            this.GainComboBox.Location = new System.Drawing.Point(13, 34);
            this.GainComboBox.Name = "GainComboBox";
            this.GainComboBox.Size = new System.Drawing.Size(80, 21);
            this.GainComboBox.TabIndex = 31;
            this.GainComboBox.SelectedIndexChanged += new System.EventHandler(this.GainComboBox_SelectedIndexChanged);
            // 
            // LowCutLabel
            // 
            this.LowCutLabel.AutoSize = true;
            this.LowCutLabel.Location = new System.Drawing.Point(119, 18);
            this.LowCutLabel.Name = "LowCutLabel";
            this.LowCutLabel.Size = new System.Drawing.Size(88, 13);
            this.LowCutLabel.TabIndex = 26;
            this.LowCutLabel.Text = "Low cut freq (Hz)";
            // 
            // LowCutComboBox
            // 
            this.LowCutComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LowCutComboBox.FormattingEnabled = true;
            this.LowCutComboBox.Items.AddRange(new object[] {
            "0.1",
            "1",
            "10",
            "100"});
            this.LowCutComboBox.Location = new System.Drawing.Point(122, 34);
            this.LowCutComboBox.Name = "LowCutComboBox";
            this.LowCutComboBox.Size = new System.Drawing.Size(80, 21);
            this.LowCutComboBox.TabIndex = 25;
            this.LowCutComboBox.SelectedIndexChanged += new System.EventHandler(this.LowCutComboBox_SelectedIndexChanged);
            // 
            // StimGroupBox
            // 
            this.StimGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.StimGroupBox.Controls.Add(this.tableLayoutPanel1);
            this.StimGroupBox.Controls.Add(this.tabControl1);
            this.StimGroupBox.Location = new System.Drawing.Point(459, 3);
            this.StimGroupBox.Name = "StimGroupBox";
            this.StimGroupBox.Size = new System.Drawing.Size(3, 253);
            this.StimGroupBox.TabIndex = 34;
            this.StimGroupBox.TabStop = false;
            this.StimGroupBox.Text = "Stimulation";
            this.StimGroupBox.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 253F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.StimControlsPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.StimPanel, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 37);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(0, 213);
            this.tableLayoutPanel1.TabIndex = 89;
            // 
            // StimControlsPanel
            // 
            this.StimControlsPanel.Controls.Add(this.StimChannelDialogButton);
            this.StimControlsPanel.Controls.Add(this.label16);
            this.StimControlsPanel.Controls.Add(this.label12);
            this.StimControlsPanel.Controls.Add(this.StimChannelComboBox);
            this.StimControlsPanel.Controls.Add(this.AutoIncrementCheckBox);
            this.StimControlsPanel.Controls.Add(this.MinusButton);
            this.StimControlsPanel.Controls.Add(this.PlusButton);
            this.StimControlsPanel.Controls.Add(this.OneRepDurationLabel);
            this.StimControlsPanel.Controls.Add(this.StimulatorComboBox);
            this.StimControlsPanel.Controls.Add(this.StimRepetitionsLabel);
            this.StimControlsPanel.Controls.Add(this.StimulatorEnabledCheckBox);
            this.StimControlsPanel.Controls.Add(this.StimPatternEnabledCheckBox);
            this.StimControlsPanel.Controls.Add(this.IncrementComboBox);
            this.StimControlsPanel.Controls.Add(this.StimRepetitionsComboBox);
            this.StimControlsPanel.Controls.Add(this.AmplitudeIncrementLabel1);
            this.StimControlsPanel.Controls.Add(this.TotalDurationLabel);
            this.StimControlsPanel.Controls.Add(this.ContinuousCheckBox);
            this.StimControlsPanel.Controls.Add(this.StimWaveformParamsGridView);
            this.StimControlsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimControlsPanel.Location = new System.Drawing.Point(3, 3);
            this.StimControlsPanel.Name = "StimControlsPanel";
            this.StimControlsPanel.Size = new System.Drawing.Size(247, 207);
            this.StimControlsPanel.TabIndex = 88;
            // 
            // StimChannelDialogButton
            // 
            this.StimChannelDialogButton.Location = new System.Drawing.Point(214, 24);
            this.StimChannelDialogButton.Name = "StimChannelDialogButton";
            this.StimChannelDialogButton.Size = new System.Drawing.Size(25, 23);
            this.StimChannelDialogButton.TabIndex = 92;
            this.StimChannelDialogButton.Text = "...";
            this.StimChannelDialogButton.UseVisualStyleBackColor = true;
            this.StimChannelDialogButton.Click += new System.EventHandler(this.StimChannelDialogButton_Click);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(136, 28);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(20, 13);
            this.label16.TabIndex = 91;
            this.label16.Text = "Ch";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new System.Drawing.Point(110, 28);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(22, 13);
            this.label12.TabIndex = 90;
            this.label12.Text = "-->";
            // 
            // StimChannelComboBox
            // 
            this.StimChannelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.StimChannelComboBox.FormattingEnabled = true;
            this.StimChannelComboBox.Items.AddRange(new object[] {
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
            this.StimChannelComboBox.Location = new System.Drawing.Point(160, 25);
            this.StimChannelComboBox.Name = "StimChannelComboBox";
            this.StimChannelComboBox.Size = new System.Drawing.Size(50, 21);
            this.StimChannelComboBox.TabIndex = 89;
            this.StimChannelComboBox.SelectedIndexChanged += new System.EventHandler(this.StimChannelComboBox_SelectedIndexChanged);
            // 
            // AutoIncrementCheckBox
            // 
            this.AutoIncrementCheckBox.AutoSize = true;
            this.AutoIncrementCheckBox.Location = new System.Drawing.Point(160, 187);
            this.AutoIncrementCheckBox.Name = "AutoIncrementCheckBox";
            this.AutoIncrementCheckBox.Size = new System.Drawing.Size(66, 17);
            this.AutoIncrementCheckBox.TabIndex = 88;
            this.AutoIncrementCheckBox.Text = "Auto Inc";
            this.AutoIncrementCheckBox.UseVisualStyleBackColor = true;
            this.AutoIncrementCheckBox.CheckedChanged += new System.EventHandler(this.AutoIncrementCheckBox_CheckedChanged);
            // 
            // MinusButton
            // 
            this.MinusButton.Location = new System.Drawing.Point(131, 184);
            this.MinusButton.Name = "MinusButton";
            this.MinusButton.Size = new System.Drawing.Size(22, 21);
            this.MinusButton.TabIndex = 87;
            this.MinusButton.Text = "-";
            this.MinusButton.UseVisualStyleBackColor = true;
            this.MinusButton.Click += new System.EventHandler(this.MinusButton_Click);
            // 
            // PlusButton
            // 
            this.PlusButton.Location = new System.Drawing.Point(103, 184);
            this.PlusButton.Name = "PlusButton";
            this.PlusButton.Size = new System.Drawing.Size(22, 21);
            this.PlusButton.TabIndex = 86;
            this.PlusButton.Text = "+";
            this.PlusButton.UseVisualStyleBackColor = true;
            this.PlusButton.Click += new System.EventHandler(this.PlusButton_Click);
            // 
            // OneRepDurationLabel
            // 
            this.OneRepDurationLabel.AutoSize = true;
            this.OneRepDurationLabel.Location = new System.Drawing.Point(94, 154);
            this.OneRepDurationLabel.Name = "OneRepDurationLabel";
            this.OneRepDurationLabel.Size = new System.Drawing.Size(114, 13);
            this.OneRepDurationLabel.TabIndex = 64;
            this.OneRepDurationLabel.Text = "One rep duration: 0 ms";
            // 
            // StimulatorComboBox
            // 
            this.StimulatorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.StimulatorComboBox.FormattingEnabled = true;
            this.StimulatorComboBox.Items.AddRange(new object[] {
            "F1",
            "F2"});
            this.StimulatorComboBox.Location = new System.Drawing.Point(56, 25);
            this.StimulatorComboBox.Name = "StimulatorComboBox";
            this.StimulatorComboBox.Size = new System.Drawing.Size(50, 21);
            this.StimulatorComboBox.TabIndex = 34;
            this.StimulatorComboBox.SelectedIndexChanged += new System.EventHandler(this.StimulatorComboBox_SelectedIndexChanged);
            // 
            // StimRepetitionsLabel
            // 
            this.StimRepetitionsLabel.AutoSize = true;
            this.StimRepetitionsLabel.Location = new System.Drawing.Point(58, 160);
            this.StimRepetitionsLabel.Name = "StimRepetitionsLabel";
            this.StimRepetitionsLabel.Size = new System.Drawing.Size(32, 13);
            this.StimRepetitionsLabel.TabIndex = 43;
            this.StimRepetitionsLabel.Text = "Reps";
            // 
            // StimulatorEnabledCheckBox
            // 
            this.StimulatorEnabledCheckBox.AutoSize = true;
            this.StimulatorEnabledCheckBox.Location = new System.Drawing.Point(6, 27);
            this.StimulatorEnabledCheckBox.Name = "StimulatorEnabledCheckBox";
            this.StimulatorEnabledCheckBox.Size = new System.Drawing.Size(46, 17);
            this.StimulatorEnabledCheckBox.TabIndex = 84;
            this.StimulatorEnabledCheckBox.Text = "Stim";
            this.StimulatorEnabledCheckBox.UseVisualStyleBackColor = true;
            this.StimulatorEnabledCheckBox.CheckedChanged += new System.EventHandler(this.StimulatorEnabledCheckBox_CheckedChanged);
            // 
            // StimPatternEnabledCheckBox
            // 
            this.StimPatternEnabledCheckBox.AutoSize = true;
            this.StimPatternEnabledCheckBox.Location = new System.Drawing.Point(6, 5);
            this.StimPatternEnabledCheckBox.Name = "StimPatternEnabledCheckBox";
            this.StimPatternEnabledCheckBox.Size = new System.Drawing.Size(82, 17);
            this.StimPatternEnabledCheckBox.TabIndex = 58;
            this.StimPatternEnabledCheckBox.Text = "Enable step";
            this.StimPatternEnabledCheckBox.UseVisualStyleBackColor = true;
            this.StimPatternEnabledCheckBox.CheckedChanged += new System.EventHandler(this.StimEnabledCheckBox_CheckedChanged);
            // 
            // IncrementComboBox
            // 
            this.IncrementComboBox.FormattingEnabled = true;
            this.IncrementComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "5",
            "10",
            "15",
            "20"});
            this.IncrementComboBox.Location = new System.Drawing.Point(3, 183);
            this.IncrementComboBox.Name = "IncrementComboBox";
            this.IncrementComboBox.Size = new System.Drawing.Size(55, 21);
            this.IncrementComboBox.TabIndex = 79;
            this.IncrementComboBox.SelectedIndexChanged += new System.EventHandler(this.IncrementComboBox_SelectedIndexChanged);
            this.IncrementComboBox.Leave += new System.EventHandler(this.IncrementComboBox_Leave);
            this.IncrementComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IncrementComboBox_KeyDown);
            // 
            // StimRepetitionsComboBox
            // 
            this.StimRepetitionsComboBox.FormattingEnabled = true;
            this.StimRepetitionsComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.StimRepetitionsComboBox.Location = new System.Drawing.Point(3, 156);
            this.StimRepetitionsComboBox.Name = "StimRepetitionsComboBox";
            this.StimRepetitionsComboBox.Size = new System.Drawing.Size(55, 21);
            this.StimRepetitionsComboBox.TabIndex = 59;
            this.StimRepetitionsComboBox.SelectedIndexChanged += new System.EventHandler(this.StimRepetitionsComboBox_SelectedIndexChanged);
            this.StimRepetitionsComboBox.Leave += new System.EventHandler(this.StimRepetitionsComboBox_Leave);
            this.StimRepetitionsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.StimRepetitionsComboBox_KeyDown);
            // 
            // AmplitudeIncrementLabel1
            // 
            this.AmplitudeIncrementLabel1.AutoSize = true;
            this.AmplitudeIncrementLabel1.Location = new System.Drawing.Point(60, 187);
            this.AmplitudeIncrementLabel1.Name = "AmplitudeIncrementLabel1";
            this.AmplitudeIncrementLabel1.Size = new System.Drawing.Size(40, 13);
            this.AmplitudeIncrementLabel1.TabIndex = 78;
            this.AmplitudeIncrementLabel1.Text = "(+/-uA)";
            // 
            // TotalDurationLabel
            // 
            this.TotalDurationLabel.AutoSize = true;
            this.TotalDurationLabel.Location = new System.Drawing.Point(97, 168);
            this.TotalDurationLabel.Name = "TotalDurationLabel";
            this.TotalDurationLabel.Size = new System.Drawing.Size(110, 13);
            this.TotalDurationLabel.TabIndex = 65;
            this.TotalDurationLabel.Text = "All reps duration: 0 ms";
            this.TotalDurationLabel.Visible = false;
            // 
            // ContinuousCheckBox
            // 
            this.ContinuousCheckBox.AutoSize = true;
            this.ContinuousCheckBox.Location = new System.Drawing.Point(3, 137);
            this.ContinuousCheckBox.Name = "ContinuousCheckBox";
            this.ContinuousCheckBox.Size = new System.Drawing.Size(157, 17);
            this.ContinuousCheckBox.TabIndex = 76;
            this.ContinuousCheckBox.Text = "Repeat pattern to trace end";
            this.ContinuousCheckBox.UseVisualStyleBackColor = true;
            this.ContinuousCheckBox.Visible = false;
            this.ContinuousCheckBox.CheckedChanged += new System.EventHandler(this.ContinuousCheckBox_CheckedChanged);
            // 
            // StimWaveformParamsGridView
            // 
            this.StimWaveformParamsGridView.AllowUserToAddRows = false;
            this.StimWaveformParamsGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.StimWaveformParamsGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.StimWaveformParamsGridView.ColumnHeadersHeight = 20;
            this.StimWaveformParamsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.StimWaveformParamsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.StimWaveformParamsGridView.ContextMenuStrip = this.StimGridContextMenuStrip;
            this.StimWaveformParamsGridView.Location = new System.Drawing.Point(2, 49);
            this.StimWaveformParamsGridView.MultiSelect = false;
            this.StimWaveformParamsGridView.Name = "StimWaveformParamsGridView";
            this.StimWaveformParamsGridView.RowHeadersVisible = false;
            this.StimWaveformParamsGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.StimWaveformParamsGridView.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.StimWaveformParamsGridView.RowTemplate.Height = 20;
            this.StimWaveformParamsGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.StimWaveformParamsGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.StimWaveformParamsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.StimWaveformParamsGridView.Size = new System.Drawing.Size(242, 101);
            this.StimWaveformParamsGridView.TabIndex = 36;
            this.StimWaveformParamsGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.StimWaveformParamsGridView_CellMouseDown);
            this.StimWaveformParamsGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.StimWaveformParamsGridView_CellEndEdit);
            this.StimWaveformParamsGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.StimWaveformParamsGridView_CurrentCellDirtyStateChanged);
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Column1.HeaderText = "Type";
            this.Column1.Items.AddRange(new object[] {
            "Pulse",
            "Const",
            "Ramp"});
            this.Column1.MinimumWidth = 50;
            this.Column1.Name = "Column1";
            this.Column1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column1.Width = 60;
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Column2.FillWeight = 103.6496F;
            this.Column2.HeaderText = "Length (ms)";
            this.Column2.MinimumWidth = 60;
            this.Column2.Name = "Column2";
            this.Column2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column2.Width = 71;
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column3.FillWeight = 96.35036F;
            this.Column3.HeaderText = "Amplitude (uA)";
            this.Column3.MinimumWidth = 80;
            this.Column3.Name = "Column3";
            this.Column3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // StimGridContextMenuStrip
            // 
            this.StimGridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DeleteRowToolStripMenuItem,
            this.insertAboveSelectedRowToolStripMenuItem,
            this.toolStripMenuItem2,
            this.copyAllToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator1,
            this.clearAllToolStripMenuItem});
            this.StimGridContextMenuStrip.Name = "contextMenuStrip1";
            this.StimGridContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.StimGridContextMenuStrip.Size = new System.Drawing.Size(241, 126);
            // 
            // DeleteRowToolStripMenuItem
            // 
            this.DeleteRowToolStripMenuItem.AutoToolTip = true;
            this.DeleteRowToolStripMenuItem.Name = "DeleteRowToolStripMenuItem";
            this.DeleteRowToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.DeleteRowToolStripMenuItem.Text = "Delete Selected Row";
            this.DeleteRowToolStripMenuItem.Click += new System.EventHandler(this.DeleteRowToolStripMenuItem_Click);
            // 
            // insertAboveSelectedRowToolStripMenuItem
            // 
            this.insertAboveSelectedRowToolStripMenuItem.Name = "insertAboveSelectedRowToolStripMenuItem";
            this.insertAboveSelectedRowToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.insertAboveSelectedRowToolStripMenuItem.Text = "Insert Row Above Selected Row";
            this.insertAboveSelectedRowToolStripMenuItem.Click += new System.EventHandler(this.insertAboveSelectedRowToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(237, 6);
            // 
            // copyAllToolStripMenuItem
            // 
            this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            this.copyAllToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.copyAllToolStripMenuItem.Text = "Copy Stimulator Waveform";
            this.copyAllToolStripMenuItem.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.pasteToolStripMenuItem.Text = "Paste Stimulator Waveform";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(237, 6);
            // 
            // clearAllToolStripMenuItem
            // 
            this.clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            this.clearAllToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.clearAllToolStripMenuItem.Text = "Delete All Rows";
            this.clearAllToolStripMenuItem.Click += new System.EventHandler(this.clearAllToolStripMenuItem_Click);
            // 
            // StimPanel
            // 
            this.StimPanel.Controls.Add(this.StimChartPanel);
            this.StimPanel.Controls.Add(this.LegendPanel);
            this.StimPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimPanel.Location = new System.Drawing.Point(256, 3);
            this.StimPanel.Name = "StimPanel";
            this.StimPanel.Size = new System.Drawing.Size(1, 207);
            this.StimPanel.TabIndex = 86;
            // 
            // StimChartPanel
            // 
            this.StimChartPanel.Controls.Add(this.StimScatterGraph);
            this.StimChartPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimChartPanel.Location = new System.Drawing.Point(0, 24);
            this.StimChartPanel.Name = "StimChartPanel";
            this.StimChartPanel.Size = new System.Drawing.Size(1, 183);
            this.StimChartPanel.TabIndex = 88;
            // 
            // StimScatterGraph
            // 
            this.StimScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.StimScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimScatterGraph.InteractionMode = ((NationalInstruments.UI.GraphInteractionModes)((((((((NationalInstruments.UI.GraphInteractionModes.ZoomX | NationalInstruments.UI.GraphInteractionModes.ZoomY) 
            | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint) 
            | NationalInstruments.UI.GraphInteractionModes.PanX) 
            | NationalInstruments.UI.GraphInteractionModes.PanY) 
            | NationalInstruments.UI.GraphInteractionModes.DragCursor) 
            | NationalInstruments.UI.GraphInteractionModes.DragAnnotationCaption) 
            | NationalInstruments.UI.GraphInteractionModes.EditRange)));
            this.StimScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.StimScatterGraph.Name = "StimScatterGraph";
            this.StimScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1,
            this.scatterPlot2,
            this.scatterPlot3,
            this.scatterPlot4});
            this.StimScatterGraph.Size = new System.Drawing.Size(1, 183);
            this.StimScatterGraph.TabIndex = 33;
            this.StimScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis2});
            this.StimScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis2});
            // 
            // scatterPlot1
            // 
            this.scatterPlot1.ToolTipsEnabled = true;
            this.scatterPlot1.XAxis = this.xAxis2;
            this.scatterPlot1.YAxis = this.yAxis2;
            // 
            // xAxis2
            // 
            this.xAxis2.Caption = "  ";
            this.xAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis2.MajorDivisions.GridVisible = true;
            // 
            // yAxis2
            // 
            this.yAxis2.Caption = "uA";
            this.yAxis2.CaptionVisible = false;
            this.yAxis2.EditRangeNumericFormatMode = NationalInstruments.UI.NumericFormatMode.CreateGenericMode("0.##");
            this.yAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis2.MajorDivisions.GridVisible = true;
            // 
            // scatterPlot2
            // 
            this.scatterPlot2.LineColor = System.Drawing.Color.Red;
            this.scatterPlot2.XAxis = this.xAxis2;
            this.scatterPlot2.YAxis = this.yAxis2;
            // 
            // scatterPlot3
            // 
            this.scatterPlot3.LineColor = System.Drawing.Color.RoyalBlue;
            this.scatterPlot3.XAxis = this.xAxis2;
            this.scatterPlot3.YAxis = this.yAxis2;
            // 
            // scatterPlot4
            // 
            this.scatterPlot4.LineColor = System.Drawing.Color.Yellow;
            this.scatterPlot4.XAxis = this.xAxis2;
            this.scatterPlot4.YAxis = this.yAxis2;
            // 
            // LegendPanel
            // 
            this.LegendPanel.Controls.Add(this.labelV1);
            this.LegendPanel.Controls.Add(this.panel1);
            this.LegendPanel.Controls.Add(this.Legendlabel);
            this.LegendPanel.Controls.Add(this.panel2);
            this.LegendPanel.Controls.Add(this.panel3);
            this.LegendPanel.Controls.Add(this.labelF2);
            this.LegendPanel.Controls.Add(this.panel4);
            this.LegendPanel.Controls.Add(this.labelV2);
            this.LegendPanel.Controls.Add(this.labelF1);
            this.LegendPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.LegendPanel.Location = new System.Drawing.Point(0, 0);
            this.LegendPanel.Name = "LegendPanel";
            this.LegendPanel.Size = new System.Drawing.Size(1, 24);
            this.LegendPanel.TabIndex = 87;
            // 
            // labelV1
            // 
            this.labelV1.AutoSize = true;
            this.labelV1.Location = new System.Drawing.Point(77, 5);
            this.labelV1.Name = "labelV1";
            this.labelV1.Size = new System.Drawing.Size(19, 13);
            this.labelV1.TabIndex = 80;
            this.labelV1.Text = "F1";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Lime;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(60, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(12, 12);
            this.panel1.TabIndex = 69;
            // 
            // Legendlabel
            // 
            this.Legendlabel.AutoSize = true;
            this.Legendlabel.Location = new System.Drawing.Point(3, 4);
            this.Legendlabel.Name = "Legendlabel";
            this.Legendlabel.Size = new System.Drawing.Size(49, 13);
            this.Legendlabel.TabIndex = 85;
            this.Legendlabel.Text = "Legend: ";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Red;
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Location = new System.Drawing.Point(112, 5);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(12, 12);
            this.panel2.TabIndex = 73;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.RoyalBlue;
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Location = new System.Drawing.Point(166, 6);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(12, 12);
            this.panel3.TabIndex = 74;
            this.panel3.Visible = false;
            // 
            // labelF2
            // 
            this.labelF2.AutoSize = true;
            this.labelF2.Location = new System.Drawing.Point(234, 6);
            this.labelF2.Name = "labelF2";
            this.labelF2.Size = new System.Drawing.Size(31, 13);
            this.labelF2.TabIndex = 83;
            this.labelF2.Text = "F2    ";
            this.labelF2.Visible = false;
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.Yellow;
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Location = new System.Drawing.Point(217, 6);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(12, 12);
            this.panel4.TabIndex = 75;
            this.panel4.Visible = false;
            // 
            // labelV2
            // 
            this.labelV2.AutoSize = true;
            this.labelV2.Location = new System.Drawing.Point(182, 5);
            this.labelV2.Name = "labelV2";
            this.labelV2.Size = new System.Drawing.Size(32, 13);
            this.labelV2.TabIndex = 82;
            this.labelV2.Text = "V2    ";
            this.labelV2.Visible = false;
            // 
            // labelF1
            // 
            this.labelF1.AutoSize = true;
            this.labelF1.Location = new System.Drawing.Point(128, 5);
            this.labelF1.Name = "labelF1";
            this.labelF1.Size = new System.Drawing.Size(19, 13);
            this.labelF1.TabIndex = 81;
            this.labelF1.Text = "F2";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage8);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabPage6);
            this.tabControl1.Controls.Add(this.tabPage7);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControl1.Location = new System.Drawing.Point(3, 16);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(0, 21);
            this.tabControl1.TabIndex = 64;
            this.tabControl1.Visible = false;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(0, 0);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Step 1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(0, 0);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Step 2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(0, 0);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Step 3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // tabPage8
            // 
            this.tabPage8.BackColor = System.Drawing.Color.Transparent;
            this.tabPage8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabPage8.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tabPage8.Location = new System.Drawing.Point(4, 22);
            this.tabPage8.Name = "tabPage8";
            this.tabPage8.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage8.Size = new System.Drawing.Size(0, 0);
            this.tabPage8.TabIndex = 7;
            this.tabPage8.Text = "Step 4";
            this.tabPage8.UseVisualStyleBackColor = true;
            // 
            // tabPage4
            // 
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(0, 0);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Step 5";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // tabPage5
            // 
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(0, 0);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Step 6";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // tabPage6
            // 
            this.tabPage6.Location = new System.Drawing.Point(4, 22);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(0, 0);
            this.tabPage6.TabIndex = 5;
            this.tabPage6.Text = "Step 7";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // tabPage7
            // 
            this.tabPage7.Location = new System.Drawing.Point(4, 22);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage7.Size = new System.Drawing.Size(0, 0);
            this.tabPage7.TabIndex = 6;
            this.tabPage7.Text = "Step 8";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // FilenameTextBox
            // 
            this.FilenameTextBox.Location = new System.Drawing.Point(10, 33);
            this.FilenameTextBox.Name = "FilenameTextBox";
            this.FilenameTextBox.Size = new System.Drawing.Size(201, 20);
            this.FilenameTextBox.TabIndex = 35;
            this.FilenameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilenameTextBox_KeyDown);
            this.FilenameTextBox.Leave += new System.EventHandler(this.FilenameTextBox_Leave);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.StorageEnabledCheckBox);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.FilenameTextBox);
            this.groupBox1.Location = new System.Drawing.Point(229, 179);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(224, 76);
            this.groupBox1.TabIndex = 37;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Save raw data";
            // 
            // StorageEnabledCheckBox
            // 
            this.StorageEnabledCheckBox.AutoSize = true;
            this.StorageEnabledCheckBox.Location = new System.Drawing.Point(12, 56);
            this.StorageEnabledCheckBox.Name = "StorageEnabledCheckBox";
            this.StorageEnabledCheckBox.Size = new System.Drawing.Size(97, 17);
            this.StorageEnabledCheckBox.TabIndex = 85;
            this.StorageEnabledCheckBox.Text = "Enable storage";
            this.StorageEnabledCheckBox.UseVisualStyleBackColor = true;
            this.StorageEnabledCheckBox.CheckedChanged += new System.EventHandler(this.StorageEnabledCheckBox_CheckedChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(7, 16);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(88, 13);
            this.label13.TabIndex = 36;
            this.label13.Text = "Filename modifier";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.AcqTraceNumberLabel);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.AcqTraceDurationLabel);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(6, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(217, 65);
            this.groupBox2.TabIndex = 38;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Acquired";
            // 
            // OutTraceNumberLabel
            // 
            this.OutTraceNumberLabel.AutoSize = true;
            this.OutTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OutTraceNumberLabel.Location = new System.Drawing.Point(15, 36);
            this.OutTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            this.OutTraceNumberLabel.Name = "OutTraceNumberLabel";
            this.OutTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            this.OutTraceNumberLabel.TabIndex = 48;
            this.OutTraceNumberLabel.Text = "1";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(15, 21);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(45, 13);
            this.label15.TabIndex = 47;
            this.label15.Text = "Trace #";
            // 
            // OutTraceDurationLabel
            // 
            this.OutTraceDurationLabel.AutoSize = true;
            this.OutTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OutTraceDurationLabel.Location = new System.Drawing.Point(78, 36);
            this.OutTraceDurationLabel.Margin = new System.Windows.Forms.Padding(0);
            this.OutTraceDurationLabel.Name = "OutTraceDurationLabel";
            this.OutTraceDurationLabel.Size = new System.Drawing.Size(69, 20);
            this.OutTraceDurationLabel.TabIndex = 45;
            this.OutTraceDurationLabel.Text = "0:00:00";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(77, 21);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(124, 13);
            this.label20.TabIndex = 46;
            this.label20.Text = "Trace duration remaining";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.OutTraceNumberLabel);
            this.groupBox3.Controls.Add(this.label20);
            this.groupBox3.Controls.Add(this.OutTraceDurationLabel);
            this.groupBox3.Location = new System.Drawing.Point(229, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(224, 65);
            this.groupBox3.TabIndex = 49;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Analyzed";
            // 
            // NoStimAcquireMed64R2DataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(458, 288);
            this.Name = "NoStimAcquireMed64R2DataGui";
            this.Size = new System.Drawing.Size(461, 288);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            contentPanel.ResumeLayout(false);
            this.SessionDurationGroupBox.ResumeLayout(false);
            this.SessionDurationGroupBox.PerformLayout();
            this.GeneralGroupBox.ResumeLayout(false);
            this.GeneralGroupBox.PerformLayout();
            this.StimGroupBox.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.StimControlsPanel.ResumeLayout(false);
            this.StimControlsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StimWaveformParamsGridView)).EndInit();
            this.StimGridContextMenuStrip.ResumeLayout(false);
            this.StimPanel.ResumeLayout(false);
            this.StimChartPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.StimScatterGraph)).EndInit();
            this.LegendPanel.ResumeLayout(false);
            this.LegendPanel.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.GroupBox SessionDurationGroupBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox DurationSecondsComboBox;
        private System.Windows.Forms.ComboBox DurationMinutesComboBox;
        private System.Windows.Forms.ComboBox DurationHoursComboBox;
        private System.Windows.Forms.GroupBox GeneralGroupBox;
        private System.Windows.Forms.Label LowCutLabel;
        private System.Windows.Forms.ComboBox LowCutComboBox;
        private System.Windows.Forms.GroupBox StimGroupBox;
        private System.Windows.Forms.ComboBox StimulatorComboBox;
        private System.Windows.Forms.DataGridView StimWaveformParamsGridView;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.ComboBox GainComboBox;
        private System.Windows.Forms.TextBox ActiveChannelsTextBox;
        private System.Windows.Forms.Label StimRepetitionsLabel;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.ComboBox IntervalEveryHoursComboBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox IntervalEverySecondsComboBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox IntervalEveryMinutesComboBox;
        private System.Windows.Forms.TextBox FilenameTextBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox NumTracesComboBox;
        private System.Windows.Forms.ContextMenuStrip StimGridContextMenuStrip;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem DeleteRowToolStripMenuItem;

        private System.Windows.Forms.Label AcqTraceDurationLabel;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label AcqTraceNumberLabel;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label OutTraceNumberLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label OutTraceDurationLabel;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.CheckBox StimPatternEnabledCheckBox;
        private System.Windows.Forms.ComboBox StimRepetitionsComboBox;
        private System.Windows.Forms.Button ActiveChannelsBrowseButton;
        private System.Windows.Forms.Label OneRepDurationLabel;
        private System.Windows.Forms.Label TotalDurationLabel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.TabPage tabPage7;
        private System.Windows.Forms.TabPage tabPage8;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.CheckBox ContinuousCheckBox;
        private System.Windows.Forms.ComboBox IncrementComboBox;
        private System.Windows.Forms.Label AmplitudeIncrementLabel1;
        private System.Windows.Forms.Label labelF1;
        private System.Windows.Forms.CheckBox StimulatorEnabledCheckBox;
        private System.Windows.Forms.Label Legendlabel;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox StorageEnabledCheckBox;
        private System.Windows.Forms.ToolTip AcquireToolTip;
        private System.Windows.Forms.ToolStripMenuItem clearAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem copyAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem insertAboveSelectedRowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Panel StimPanel;
        private NationalInstruments.UI.WindowsForms.ScatterGraph StimScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis2;
        private NationalInstruments.UI.YAxis yAxis2;
        private NationalInstruments.UI.ScatterPlot scatterPlot2;
        private NationalInstruments.UI.ScatterPlot scatterPlot3;
        private NationalInstruments.UI.ScatterPlot scatterPlot4;
        private System.Windows.Forms.Label labelV1;
        private System.Windows.Forms.Panel StimControlsPanel;
        private System.Windows.Forms.Panel LegendPanel;
        private System.Windows.Forms.Panel StimChartPanel;
        private System.Windows.Forms.Button MinusButton;
        private System.Windows.Forms.Button PlusButton;
        private System.Windows.Forms.CheckBox AutoIncrementCheckBox;
        private System.Windows.Forms.DataGridViewComboBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox HighCutComboBox;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label labelF2;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label labelV2;
        private System.Windows.Forms.CheckBox LoopCheckBox;
        private System.Windows.Forms.CheckBox PreCheckBox;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox StimChannelComboBox;
        private System.Windows.Forms.Button StimChannelDialogButton;
        private System.Windows.Forms.Label label18;
    }
}
