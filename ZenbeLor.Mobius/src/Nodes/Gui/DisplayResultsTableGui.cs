/*
 * Shows a node's results text in a read-only, non-wrapping monospaced box that fills the content
 * panel. SetSettings_OnGuiThread copies TableText under the node's ssLock, and display updates do
 * nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Windows.Forms;

using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// Shows the results table text of a DisplayResultsTableNode.
	/// </summary>
	public class DisplayResultsTableGui : BaseNodeGui
	{
        DisplayResultsTableNode logic;

        private RichTextBox ResultsTextBox;

		public DisplayResultsTableGui()
		{
		}

		public DisplayResultsTableGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
		{
            // The cast throws InvalidCastException if the logic passed in is not a
            // DisplayResultsTableNode.
            this.logic = (DisplayResultsTableNode)nodeLogic;

            InitializeComponent();
		}

        protected override void SetSettings_OnGuiThread()
        {
            try
            {
                lock (logic.ssLock)
                {
                    ResultsTextBox.Text = logic.settings.TableText;
                }
            }
            catch (Exception e)
            {
                // Rethrows with the original stack trace text as the new exception's message.
                throw new Exception(e.StackTrace);
            }
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            
        }

        #region Implementation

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
            this.ResultsTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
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
        #endregion		
    }
}
