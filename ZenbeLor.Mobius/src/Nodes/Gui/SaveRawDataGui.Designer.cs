namespace ZenbeLor.Mobius.Nodes.Gui
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    partial class SaveRawDataGui 
    {
        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            FilenameModifierTextBox = new System.Windows.Forms.TextBox();
            FormatLabel = new System.Windows.Forms.Label();
            FormatComboBox = new System.Windows.Forms.ComboBox();
            FileNameModifierLabel = new System.Windows.Forms.Label();
            enableStorageCheckBox = new System.Windows.Forms.CheckBox();
            StepFilterCheckBox = new System.Windows.Forms.CheckBox();
            OneFilePerTraceCheckBox = new System.Windows.Forms.CheckBox();
            ExportDirectoryLabel = new System.Windows.Forms.Label();
            ExportDirectoryTextBox = new System.Windows.Forms.TextBox();
            ExportDirectoryDialogOpenButton = new System.Windows.Forms.Button();
            StepFilterComboBox = new System.Windows.Forms.ComboBox();
            contentPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // FilenameModifierTextBox
            // 

            FilenameModifierTextBox.BackColor = System.Drawing.SystemColors.Window;
            FilenameModifierTextBox.Location = new System.Drawing.Point(10, 22);
            FilenameModifierTextBox.Name = "FilenameModifierTextBox";
            FilenameModifierTextBox.Size = new System.Drawing.Size(183, 20);
            FilenameModifierTextBox.TabIndex = 24;
            FilenameModifierTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilenameModifierTextBox_KeyDown);
            FilenameModifierTextBox.Leave += new System.EventHandler(this.FilenameModifierTextBox_Leave);
            // 
            // FormatLabel
            // 
            FormatLabel.AutoSize = true;
            FormatLabel.Location = new System.Drawing.Point(10, 80);
            FormatLabel.Name = "FormatLabel";
            FormatLabel.Size = new System.Drawing.Size(39, 13);
            FormatLabel.TabIndex = 29;
            FormatLabel.Text = "Format";
            // 
            // FormatComboBox
            // 
            FormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            FormatComboBox.FormattingEnabled = true;
            FormatComboBox.Items.AddRange(new object[] {
            "ASCII (text)",
            "Doubles (64-bit)",
            "Shorts (16-bit)",
            "Mobius (16-bit)"});
            FormatComboBox.Location = new System.Drawing.Point(13, 96);
            FormatComboBox.Name = "FormatComboBox";
            FormatComboBox.Size = new System.Drawing.Size(156, 21);
            FormatComboBox.TabIndex = 30;
            FormatComboBox.SelectedIndexChanged += new System.EventHandler(this.FormatComboBox_SelectedIndexChanged);
            // 
            // FileNameModifierLabel
            // 
            FileNameModifierLabel.AutoSize = true;
            FileNameModifierLabel.Location = new System.Drawing.Point(7, 5);
            FileNameModifierLabel.Name = "FileNameModifierLabel";
            FileNameModifierLabel.Size = new System.Drawing.Size(88, 13);
            FileNameModifierLabel.TabIndex = 31;
            FileNameModifierLabel.Text = "Filename modifier";
            // 
            // enableStorageCheckBox
            // 
            enableStorageCheckBox.AutoSize = true;
            enableStorageCheckBox.Location = new System.Drawing.Point(12, 48);
            enableStorageCheckBox.Name = "enableStorageCheckBox";
            enableStorageCheckBox.Size = new System.Drawing.Size(97, 17);
            enableStorageCheckBox.TabIndex = 32;
            enableStorageCheckBox.Text = "Enable storage";
            enableStorageCheckBox.UseVisualStyleBackColor = true;
            enableStorageCheckBox.CheckedChanged += new System.EventHandler(this.EnableStorageCheckBox_CheckedChanged);
            // 
            // StepFilterCheckBox
            // 
            StepFilterCheckBox.AutoSize = true;
            StepFilterCheckBox.Location = new System.Drawing.Point(13, 135);
            StepFilterCheckBox.Name = "StepFilterCheckBox";
            StepFilterCheckBox.Size = new System.Drawing.Size(70, 17);
            StepFilterCheckBox.TabIndex = 33;
            StepFilterCheckBox.Text = "Step filter";
            StepFilterCheckBox.UseVisualStyleBackColor = true;
            StepFilterCheckBox.CheckedChanged += new System.EventHandler(this.StepFilterCheckBox_CheckedChanged);
            // 
            // OneFilePerTraceCheckBox
            // 
            OneFilePerTraceCheckBox.AutoSize = true;
            OneFilePerTraceCheckBox.Location = new System.Drawing.Point(13, 163);
            OneFilePerTraceCheckBox.Name = "OneFilePerTraceCheckBox";
            OneFilePerTraceCheckBox.Size = new System.Drawing.Size(111, 17);
            OneFilePerTraceCheckBox.TabIndex = 34;
            OneFilePerTraceCheckBox.Text = "One file per Trace";
            OneFilePerTraceCheckBox.UseVisualStyleBackColor = true;
            OneFilePerTraceCheckBox.CheckedChanged += new System.EventHandler(this.OneFilePerTraceCheckBox_CheckedChanged);
            // 
            // ExportDirectoryLabel
            // 
            ExportDirectoryLabel.AutoSize = true;
            ExportDirectoryLabel.Location = new System.Drawing.Point(10, 188);
            ExportDirectoryLabel.Name = "ExportDirectoryLabel";
            ExportDirectoryLabel.Size = new System.Drawing.Size(82, 13);
            ExportDirectoryLabel.TabIndex = 35;
            ExportDirectoryLabel.Text = "Export Directory";
            // 
            // ExportDirectoryTextBox
            // 
            ExportDirectoryTextBox.Location = new System.Drawing.Point(13, 206);
            ExportDirectoryTextBox.Name = "ExportDirectoryTextBox";
            ExportDirectoryTextBox.Size = new System.Drawing.Size(144, 20);
            ExportDirectoryTextBox.TabIndex = 36;
            ExportDirectoryTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TargetDirectoryTextBox_KeyDown);
            ExportDirectoryTextBox.Leave += new System.EventHandler(this.ExportDirectoryTextBox_Leave);
            // 
            // ExportDirectoryDialogOpenButton
            // 
            ExportDirectoryDialogOpenButton.Location = new System.Drawing.Point(164, 204);
            ExportDirectoryDialogOpenButton.Name = "ExportDirectoryDialogOpenButton";
            ExportDirectoryDialogOpenButton.Size = new System.Drawing.Size(27, 23);
            ExportDirectoryDialogOpenButton.TabIndex = 37;
            ExportDirectoryDialogOpenButton.Text = "...";
            ExportDirectoryDialogOpenButton.UseVisualStyleBackColor = true;
            ExportDirectoryDialogOpenButton.Click += new System.EventHandler(this.TargetDirectoryDialogOpenButton_Click);
            // 
            // StepFilterComboBox
            // 
            StepFilterComboBox.DisplayMember = "0";
            StepFilterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            StepFilterComboBox.FormattingEnabled = true;
            StepFilterComboBox.Items.AddRange(new object[] {
            "Step1",
            "Step2",
            "Step3",
            "Step4",
            "Step5",
            "Step6",
            "Step7",
            "Step8"});
            StepFilterComboBox.Location = new System.Drawing.Point(91, 133);
            StepFilterComboBox.Name = "StepFilterComboBox";
            StepFilterComboBox.Size = new System.Drawing.Size(78, 21);
            StepFilterComboBox.TabIndex = 38;
            StepFilterComboBox.SelectedIndexChanged += new System.EventHandler(this.StepFilterComboBox_SelectedIndexChanged);
            // 
            // contentPanel
            // 
            contentPanel.Controls.Add(FormatLabel);
            contentPanel.Controls.Add(StepFilterComboBox);
            contentPanel.Controls.Add(FormatComboBox);
            contentPanel.Controls.Add(enableStorageCheckBox);
            contentPanel.Controls.Add(ExportDirectoryDialogOpenButton);
            contentPanel.Controls.Add(FileNameModifierLabel);
            contentPanel.Controls.Add(StepFilterCheckBox);
            contentPanel.Controls.Add(FilenameModifierTextBox);
            contentPanel.Controls.Add(ExportDirectoryTextBox);
            contentPanel.Controls.Add(ExportDirectoryLabel);
            contentPanel.Controls.Add(OneFilePerTraceCheckBox);
            contentPanel.Size = new System.Drawing.Size(204, 236);
            // 
            // SaveRawDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(204, 263);
            this.Name = "SaveRawDataGui";
            this.Size = new System.Drawing.Size(204, 263);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        TextBox FilenameModifierTextBox;
        ComboBox FormatComboBox;
        Label FormatLabel;
        Label FileNameModifierLabel;
        private CheckBox enableStorageCheckBox;
        private CheckBox OneFilePerTraceCheckBox;
        private CheckBox StepFilterCheckBox;
        private Label ExportDirectoryLabel;
        private Button ExportDirectoryDialogOpenButton;
        private TextBox ExportDirectoryTextBox;
        private ComboBox StepFilterComboBox;

        #endregion

    }
}
