/*
 * Shows a node's results table as read-only text in Courier New with word wrap off, so that
 * columns padded with spaces stay aligned. The text is copied from the node's settings when
 * settings are applied, and display updates do nothing, so the table changes only when settings
 * are pushed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class DisplayResultsTableGui : BaseNodeGui
    {
        private DisplayResultsTableNode logic;

        private RichTextBox ResultsTextBox;

        /// <summary>
        /// Used by the plugin system to create nodes.
        /// </summary>
        public DisplayResultsTableGui()
        {
        }

        public DisplayResultsTableGui(BaseNodeLogic nodeLogic): base(nodeLogic)
        {
            // The cast throws InvalidCastException if the panel is given any node other than a
            // DisplayResultsTableNode.
            logic = (DisplayResultsTableNode)nodeLogic;
            InitializeComponent();
        }

        protected override void SetSettings_OnGuiThread()
        {
            try
            {
                // The text is read while holding the node's ssLock, so it is never taken while
                // another holder of that lock is changing the settings.
                lock (logic.ssLock)
                {
                    ResultsTextBox.Text = logic.settings.TableText;
                }
            }
            catch (Exception ex) { throw new Exception(ex.StackTrace); }
           
        }
        protected override void UpdateDisplay_OnGuiThread()
        {
        }
        private void InitializeComponent()
        {
            this.ResultsTextBox = new System.Windows.Forms.RichTextBox();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.ResultsTextBox);
            this.contentPanel.Size = new System.Drawing.Size(938, 550);
            // 
            // ResultsTextBox
            // 
            this.ResultsTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.ResultsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ResultsTextBox.DetectUrls = false;
            this.ResultsTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ResultsTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResultsTextBox.Location = new System.Drawing.Point(0, 0);
            this.ResultsTextBox.Name = "ResultsTextBox";
            this.ResultsTextBox.ReadOnly = true;
            this.ResultsTextBox.Size = new System.Drawing.Size(938, 550);
            this.ResultsTextBox.TabIndex = 28;
            this.ResultsTextBox.Text = "";
            this.ResultsTextBox.WordWrap = false;
            // 
            // DisplayResultsTableGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(148, 93);
            this.Name = "DisplayResultsTableGui";
            this.Size = new System.Drawing.Size(938, 577);
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
