/*
 * Shows a small modeless window whose only content is a padded, centred message label. It is sized
 * to the text when created and closed by its owner, not by the user. The constructor builds the
 * designer layout, replaces the placeholder text, then sets the width from the measured message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Logic.Nodes.Gui
{
	/// <summary>
	/// Small window that shows a progress message and is closed programmatically.
	/// </summary>
	public class ProgressDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageTextLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProgressDialog(string message)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			messageTextLabel.Text = message;

			int width, height;
			GetFormSize(out width, out height);
			this.Width = width;
			this.Height = height;
			this.FormBorderStyle = FormBorderStyle.Fixed3D;
		}

		private void GetFormSize(out int width, out int height)
		{
			// Reading Handle creates the window handle here, before the form is shown, so the text
			// can be measured with the form's own device context.
			Graphics gfx = Graphics.FromHwnd(this.Handle);

			SizeF sizeF = new SizeF();
            // Measured with a 400-pixel wrap width, so long messages wrap. The width is the text
            // width plus 50, and the height is fixed at 100: text measuring 230 wide gives a form
            // 280 wide.
            sizeF = gfx.MeasureString(messageTextLabel.Text, messageTextLabel.Font, 400);    

            width = (int)sizeF.Width+50;
			height = 100;
			gfx.Dispose();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.messageTextLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// messageTextLabel
			// 
			this.messageTextLabel.AutoSize = true;
			this.messageTextLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageTextLabel.Location = new System.Drawing.Point(0, 0);
			this.messageTextLabel.Name = "messageTextLabel";
			this.messageTextLabel.Padding = new System.Windows.Forms.Padding(15);
			this.messageTextLabel.Size = new System.Drawing.Size(393, 55);
			this.messageTextLabel.TabIndex = 0;
			this.messageTextLabel.Text = "Trying to connect. This should only take a few seconds...";
			this.messageTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(393, 55);
			this.Controls.Add(this.messageTextLabel);
			this.Name = "ProgressDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Electrophysiology (Spike) Nodes - Progress";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
