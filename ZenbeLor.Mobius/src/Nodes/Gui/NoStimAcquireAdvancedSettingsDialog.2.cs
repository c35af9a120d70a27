/*
 * Shows three check boxes seeded from the caller's settings and copies each toggle straight into a
 * field that a read-only property exposes. The constructor stores the values, builds the controls,
 * then checks the boxes, and the change handlers keep fields and boxes in step. OK only closes the
 * form, so the caller reads the properties once it closes, however it was closed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	public class NoStimAcquireAdvancedSettingsDialog : Form
	{
		private bool havePreAmp   = true;
		private bool loopBack     = false;
		private bool mobiusHeartBeat;
		private bool acqWarningBeep = false;

		private IContainer components;

		protected override void Dispose( bool disposing )
		{
			if (disposing && ( components != null ))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.NoPreCheckBox = new System.Windows.Forms.CheckBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.LoopBackCheckBox = new System.Windows.Forms.CheckBox();
			this.MobiusHeartBeatCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// NoPreCheckBox
			// 
			this.NoPreCheckBox.AutoSize = true;
			this.NoPreCheckBox.Location = new System.Drawing.Point(50, 42);
			this.NoPreCheckBox.Name = "NoPreCheckBox";
			this.NoPreCheckBox.Size = new System.Drawing.Size(276, 17);
			this.NoPreCheckBox.TabIndex = 0;
			this.NoPreCheckBox.Text = "Pre-amp not connected (increase input range by 10x)";
			this.NoPreCheckBox.UseVisualStyleBackColor = true;
			this.NoPreCheckBox.CheckedChanged += new System.EventHandler(this.NoPreCheckBox_CheckedChanged);
			// 
			// OkButton
			// 
			this.OkButton.Location = new System.Drawing.Point(147, 107);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(75, 23);
			this.OkButton.TabIndex = 1;
			this.OkButton.Text = "OK";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// LoopBackCheckBox
			// 
			this.LoopBackCheckBox.AutoSize = true;
			this.LoopBackCheckBox.Location = new System.Drawing.Point(50, 16);
			this.LoopBackCheckBox.Name = "LoopBackCheckBox";
			this.LoopBackCheckBox.Size = new System.Drawing.Size(287, 17);
			this.LoopBackCheckBox.TabIndex = 2;
			this.LoopBackCheckBox.Text = "Loopback stimuli to main amp input (for debugging only)";
			this.LoopBackCheckBox.UseVisualStyleBackColor = true;
			this.LoopBackCheckBox.Visible = false;
			this.LoopBackCheckBox.CheckedChanged += new System.EventHandler(this.LoopBackCheckBox_CheckedChanged);
			// 
			// MobiusHeartBeatCheckBox
			// 
			this.MobiusHeartBeatCheckBox.AutoSize = true;
			this.MobiusHeartBeatCheckBox.Location = new System.Drawing.Point(50, 68);
			this.MobiusHeartBeatCheckBox.Name = "MobiusHeartBeatCheckBox";
			this.MobiusHeartBeatCheckBox.Size = new System.Drawing.Size(273, 17);
			this.MobiusHeartBeatCheckBox.TabIndex = 3;
			this.MobiusHeartBeatCheckBox.Text = "Mobius heartbeat (beep every 500 ms if storing data)";
			this.MobiusHeartBeatCheckBox.UseVisualStyleBackColor = true;
			this.MobiusHeartBeatCheckBox.CheckedChanged += new System.EventHandler(this.MobiusHeartBeatCheckBox_CheckedChanged);
			// 
			// NoStimAcquireAdvancedSettingsDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(378, 151);
			this.Controls.Add(this.MobiusHeartBeatCheckBox);
			this.Controls.Add(this.LoopBackCheckBox);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.NoPreCheckBox);
			this.Name = "NoStimAcquireAdvancedSettingsDialog";
			this.Text = "Advanced Settings";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.Windows.Forms.CheckBox NoPreCheckBox;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.CheckBox LoopBackCheckBox;
		private System.Windows.Forms.CheckBox MobiusHeartBeatCheckBox;

		public NoStimAcquireAdvancedSettingsDialog( bool havePreAmp, bool loopBack, bool mobiusHeartBeat )
		{
			this.havePreAmp = havePreAmp;
			this.loopBack = loopBack;
			this.mobiusHeartBeat = mobiusHeartBeat;
			InitializeComponent();
			// The box shows the negation, so havePreAmp true leaves it unchecked. Setting Checked
			// may fire the handlers, which only write back the same values.
			NoPreCheckBox.Checked = !havePreAmp;
			// The box is hidden, but the value still passes through it unchanged.
			LoopBackCheckBox.Checked = loopBack;
			MobiusHeartBeatCheckBox.Checked = mobiusHeartBeat;
		}

		public bool AcqWarningBeep
		{
			get {return acqWarningBeep;}
		}

		public bool HavePreAmp
		{
			get {return havePreAmp;}
		}

		public bool LoopBack
		{
			get {return loopBack;}
		}

		public bool MobiusHeartBeat
		{
			get {return mobiusHeartBeat;}
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void NoPreCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			havePreAmp = !NoPreCheckBox.Checked;
		}

		private void LoopBackCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			loopBack = LoopBackCheckBox.Checked;
		}

		private void MobiusHeartBeatCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			mobiusHeartBeat = MobiusHeartBeatCheckBox.Checked;
		}
	}
}
