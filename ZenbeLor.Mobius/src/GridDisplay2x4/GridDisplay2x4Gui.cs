/*
 * Shows the latest buffered data of a GridDisplay2x4Node in a 2-row by 4-column Grid2x4Control.
 * SetSettings_OnGuiThread pushes the node's display settings into the control.
 * UpdateLogicSettings, wired to the control's FireSettingsChanged event, copies the user's changes
 * back under logic.ssLock and redraws. UpdateDisplay_OnGuiThread takes a snapshot of the node's
 * fifo under incomingDataLock, scales the active channels and plots them; the two locks are taken
 * one after another and never nested.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ZenbeLor.Mobius.Nodes.Gui;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Gui.Common;


namespace ZenbeLor.Mobius.GridDisplay2x4
{
	/// <summary>
	/// Logic for the GridDisplay2x4 node.
	/// </summary>
    public class GridDisplay2x4Gui : BaseNodeGui
    {
        /// <summary>
        /// Number of channels whose thresholds UpdateThresholdValues pushes into the control.
        /// </summary>
        const int nPlots = 64;
		GridDisplay2x4Node logic;

		//Passed in during construction.
		ISharedThresholds sharedThresholds;

		#region "Standard Node stuff"
		private IContainer components;
        private ToolTip GridToolTip;
		private Grid2x4Control GridControl1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

			this.GridToolTip = new ToolTip(this.components);
			this.GridControl1 = new Grid2x4Control();
			this.contentPanel.SuspendLayout();
			this.SuspendLayout();

			// 
			// contentPanel
			// 
			this.contentPanel.Controls.Add(this.GridControl1);
			this.contentPanel.Size = new System.Drawing.Size(254, 159);

			// 
			// GridToolTip
			// 
			this.GridToolTip.AutomaticDelay = 250;
			this.GridToolTip.ShowAlways = true;

			// 
			// GridControl1
			// 
			this.GridControl1.AutoScaleCheckBoxSetting = false;
			this.GridControl1.AutoScroll = true;
			this.GridControl1.BackgroundColor = System.Drawing.Color.Black;
			this.GridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GridControl1.HighlightChannelCol = 0;
			this.GridControl1.HighlightChannelRow = 0;
			this.GridControl1.InitialChannel = 0;
			this.GridControl1.Location = new System.Drawing.Point(0, 0);
			this.GridControl1.MinimumSize = new System.Drawing.Size(50, 50);
			this.GridControl1.MinorDivisions = true;
			this.GridControl1.Name = "GridControl1";
			this.GridControl1.NumGridCols = 4;
			this.GridControl1.NumGridRows = 2;
			this.GridControl1.SharedThresholds = null;
			this.GridControl1.Size = new System.Drawing.Size(254, 159);
			this.GridControl1.TabIndex = 0;
			this.GridControl1.XMaxRange_ms = double.NaN;
			this.GridControl1.YMaxRange_uV = double.NaN;

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);

			// 
			// GridDisplay2x4Gui
			// 
			this.MinimumSize = new System.Drawing.Size(254, 186);
			this.Name = "GridDisplay2x4Gui";
			this.Size = new System.Drawing.Size(254, 186);
			this.contentPanel.ResumeLayout(false);
			this.ResumeLayout(false);
        }

        /// <summary>
        /// Creates no controls and no logic link, so GridControl1 and logic stay null.
        /// </summary>
        public GridDisplay2x4Gui() {  }
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
        public GridDisplay2x4Gui(BaseNodeLogic nodeLogic): base(nodeLogic)
        {
			// InitializeComponent runs before SetSettings because the settings override returns
			// early while GridControl1 is null, and the event is hooked only after the initial
			// settings are in. Any failure, including an InvalidCastException for another node
			// type, is logged and rethrown as a plain Exception.
			try
			{
				this.logic = (GridDisplay2x4Node)nodeLogic;

				this.InitializeComponent();
				this.ResizeRedraw = true;
				this.SetSettings();
				this.GridControl1.BackgroundColor = this.logic.ProtocolSettings.ChartBackColor;

				GridControl1.FireSettingsChanged +=new Grid2x4Control.SettingsChangedDelegate(this.UpdateLogicSettings);
			}
			catch(Exception eX)
			{
                PDebug.Tag(this, eX.ToString());
                throw new Exception(eX.Source + "\nDisplay all channels\n" + eX.Message + "\n" + eX.StackTrace);
			}
        }

        public GridDisplay2x4Gui(BaseNodeLogic nodeLogic, ISharedThresholds sharedThresholds)
            : base(nodeLogic)
        {
            try
            {
                this.logic = (GridDisplay2x4Node)nodeLogic;
                // Stored before SetSettings, because SetSettings_OnGuiThread loads thresholds only
                // when this field is non-null.
                this.sharedThresholds = sharedThresholds;

                this.InitializeComponent();
                this.ResizeRedraw = true;
                this.SetSettings();
                this.GridControl1.BackgroundColor = this.logic.ProtocolSettings.ChartBackColor;

                GridControl1.FireSettingsChanged += new Grid2x4Control.SettingsChangedDelegate(this.UpdateLogicSettings);
                GridControl1.SharedThresholds = sharedThresholds;
            }
            catch (Exception eX)
            {
				PDebug.Tag(this, eX.ToString());
				throw new Exception(eX.Source + "\nDisplay all channels\n" + eX.Message + "\n" + eX.StackTrace);
            }
        }

        /// <summary>
        /// Called by main gui
        /// </summary>
        public void UpdateChartColors(Color color)
        {
            this.GridControl1.BackgroundColor = color;
            this.GridControl1.RepaintGridControl();
        }

		/// <summary>
		/// Also copies AutoScale and AutoScaleOnce, which SetSettings_OnGuiThread never pushes
		/// back, and updates auto-scaling while still holding the lock. Notification and redraw
		/// happen after the lock is released.
		/// </summary>
		private void UpdateLogicSettings()
		{
			lock (logic.ssLock)
			{
				logic.settings.AutoScale = GridControl1.AutoScaleCheckBoxSetting;
				logic.settings.AutoScaleOnce = GridControl1.AutoScaleOnce;
				logic.settings.YMaxRange_uV = GridControl1.YMaxRange_uV;
				logic.settings.XMaxRange_ms = GridControl1.XMaxRange_ms;
				logic.settings.MinorDivisions = GridControl1.MinorDivisions;
				logic.settings.InitialChannel = GridControl1.InitialChannel;
				logic.UpdateAutoScaleSettings();
			}

			FireSettingsChanged();
			UpdateDisplay_OnGuiThread();
		}

        protected override void SetSettings_OnGuiThread()
        {
			if(GridControl1 == null) return;

			lock(logic.ssLock)
			{
				if (logic == null || logic.settings == null) return;
				GridControl1.YMaxRange_uV = logic.settings.YMaxRange_uV;
				GridControl1.XMaxRange_ms = logic.settings.XMaxRange_ms;
				GridControl1.MinorDivisions = logic.settings.MinorDivisions;
				GridControl1.InitialChannel = logic.settings.InitialChannel;
			}

			if(sharedThresholds != null) this.UpdateThresholdValues();
		}


		protected override void FlushModifications_OnGuiThread()
		{
			GridControl1.FlushModifications();
		}


        protected override void UpdateDisplay_OnGuiThread()
        {
			DataBlockFifo fifo;
			int nChannels, nTotalBufferPts;
			double[] xVals;

			lock (logic.incomingDataLock)
			{
                fifo = ((GridDisplay2x4Node)nodeLogic).Fifo;
                // Nothing is drawn while the fifo is missing or empty. Channel count, buffer
                // length and x values are captured once for the plot below.
                if (fifo == null || fifo.BufferLength == 0) return;
				nChannels = fifo.NumChannels;
				nTotalBufferPts = fifo.NumTotalBufferPoints;
				xVals = fifo.GetFifoXVals();
			}

			int nPointsPerChartArea;
            lock (logic.ssLock)
			{
				// Points per chart width are XMaxRange_ms converted to seconds times the sampling
				// rate, truncated: 100 ms at 25000 Hz gives 2500.
				nPointsPerChartArea = (int)(logic.settings.XMaxRange_ms/1000.0 * logic.settings.SamplingFreq_Hz);
			}

            try
            {
                //Allocate buffers and copy data
                double[][] outData = new double[nChannels][];

                for (uint chan = 0; chan < nChannels; chan++)
                {
                    // Rather than row check every element in the buffer loop, do this check
					// that sends less data.
					lock(logic.ssLock)
					{
						// Inactive channels leave their outData entry null.
						if(!logic.settings.ActiveChannels_ref[chan]) continue;
					}

					double[] outRaw;
					lock (logic.incomingDataLock)
					{
						outRaw = fifo.GetFifoYVals(chan);
					}

					int remainingOutputLen;
					if(nTotalBufferPts < nPointsPerChartArea)
						remainingOutputLen = nTotalBufferPts;
					else remainingOutputLen = nPointsPerChartArea;

                    // Scales in place the array GetFifoYVals returned, but only its first
                    // min(nTotalBufferPts, nPointsPerChartArea) values. With 10000 buffered points
                    // and 2500 per chart area, indices 0 to 2499 are multiplied by 1000.
                    outData[chan] = outRaw;
                    for (int j = 0; j < remainingOutputLen && j < outRaw.Length; ++ j)
                    {
                        outData[chan][j] *= 1.0e3; // convert V -> mV
                    }
                }

				lock (logic.ssLock)
				{
					GridControl1.PlotData(xVals, outData, logic.settings.ActiveChannels_ref, nPointsPerChartArea, nTotalBufferPts);
				}
			}
			catch (Exception pX)
			{
				throw new Exception("Display All Channels: Problem in UpdateDisplay_onGuiThread()...\n" + pX.Message);
			}
        }

		/// <summary>
		/// Called by the main Gui, needed if you change thresholds but don't start a
		/// new network simulation.
		/// </summary>
		public void UpdateThresholdValues()
		{
			if (GridControl1 == null || sharedThresholds == null) return;

			for (int cNum =0; cNum < nPlots; cNum++)
				GridControl1.SetPosThreshold(cNum, sharedThresholds.GetPosThreshold_mV(cNum)*1000);

			for (int cNum =0; cNum < nPlots; cNum++)
				GridControl1.SetNegThreshold(cNum, sharedThresholds.GetNegThreshold_mV(cNum)*1000);

			GridControl1.UpdateDisplay();
		}

		/// <summary>
		/// Logic for highlighting, which is locked into the grid size of 2 Rows x 4 Columns.
		/// </summary>
		/// <param name="channel"></param>
		public void HighlightChannel(int channel)
		{
			// The row is the channel divided by 8, truncated, and the column is the remainder:
			// channel 13 gives row 1, column 5.
			GridControl1.HighlightChannelRow = (int) (channel / 8.0);
			GridControl1.HighlightChannelCol = channel - (GridControl1.HighlightChannelRow * 8);

			//this will be updated on next iteration unless this is here:
			GridControl1.UpdateDisplay();
		}
    }
}
