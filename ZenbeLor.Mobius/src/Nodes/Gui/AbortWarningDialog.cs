/*
 * A small fixed-size box showing "Finishing Trace ..." with a Stop Acquisition button; the caller
 * reads the form's DialogResult to learn whether to abort.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// Modeless form is used to give a warning to the user.
	/// </summary>
	public class AbortWarningDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button ContinueButton;
		private System.Windows.Forms.Button AbortButton;

		public AbortWarningDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Button.OnClick first applies the button's own Cancel result and then raises Click, so
		/// this handler overwrites it and the form ends with Abort.
		/// </summary>
		private void AbortButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Abort;
		}

		/// <summary>
		/// Gives Ignore when the Ok button, which starts hidden, is clicked.
		/// </summary>
		private void ContinueButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Ignore;
		}
     
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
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
		    this.label1 = new System.Windows.Forms.Label();
		    this.ContinueButton = new System.Windows.Forms.Button();
		    this.AbortButton = new System.Windows.Forms.Button();
		    this.SuspendLayout();
		    // 
		    // label1
		    // 
		    this.label1.AutoSize = true;
		    this.label1.Location = new System.Drawing.Point(48, 20);
		    this.label1.Name = "label1";
		    this.label1.Size = new System.Drawing.Size(91, 13);
		    this.label1.TabIndex = 0;
		    this.label1.Text = "Finishing Trace ...";
		    // 
		    // ContinueButton
		    // 
		    this.ContinueButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		    this.ContinueButton.Location = new System.Drawing.Point(1, 10);
		    this.ContinueButton.Name = "ContinueButton";
		    this.ContinueButton.Size = new System.Drawing.Size(30, 23);
		    this.ContinueButton.TabIndex = 1;
		    this.ContinueButton.Text = "Ok";
		    this.ContinueButton.UseVisualStyleBackColor = true;
		    this.ContinueButton.Visible = false;
		    this.ContinueButton.Click += new System.EventHandler(this.ContinueButton_Click);
		    // 
		    // AbortButton
		    // 
		    this.AbortButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		    this.AbortButton.Location = new System.Drawing.Point(39, 52);
		    this.AbortButton.Name = "AbortButton";
		    this.AbortButton.Size = new System.Drawing.Size(100, 23);
		    this.AbortButton.TabIndex = 2;
		    this.AbortButton.Text = "Stop Acquisition";
		    this.AbortButton.UseVisualStyleBackColor = true;
		    this.AbortButton.Click += new System.EventHandler(this.AbortButton_Click);
		    // 
		    // AbortWarningDialog
		    // 
		    this.AcceptButton = this.AbortButton;
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.CancelButton = this.ContinueButton;
		    this.ClientSize = new System.Drawing.Size(193, 95);
		    this.ControlBox = false;
		    this.Controls.Add(this.AbortButton);
		    this.Controls.Add(this.ContinueButton);
		    this.Controls.Add(this.label1);
		    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		    this.Name = "AbortWarningDialog";
		    this.Text = "Warning";
		    this.ResumeLayout(false);
		    this.PerformLayout();
		}
		#endregion
	}
}
