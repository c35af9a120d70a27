/*
 * Shows every active input channel of a GridDisplayNode on a GridControl, and keeps the control
 * and the node's settings in step in both directions. The constructor builds the control, copies
 * the stored settings into it and then listens for its changes. UpdateLogicSettings writes those
 * changes back to the node before redrawing. UpdateDisplay_OnGuiThread takes a snapshot of the
 * node's FIFO under incomingDataLock, reads the horizontal range and sampling rate under ssLock,
 * and hands scaled per-channel arrays to the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class GridDisplayGui : BaseNodeGui
    {
        private const int nPlots = 64;

        private IContainer components;
        private ToolTip GridToolTip;
        private GridControl GridControl1;

        private GridDisplayNode logic;

        private void InitializeComponent() {
            this.components = new Container();
            this.GridToolTip = new ToolTip(this.components);
            this.GridControl1 = new GridControl();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.GridControl1);
            this.contentPanel.Size = new Size(722, 500);
            // 
            // GridToolTip
            // 
            this.GridToolTip.AutomaticDelay = 250;
            this.GridToolTip.ShowAlways = true;
            // 
            // GridControl1
            // 
            this.GridControl1.AutoScaleCheckBoxSetting = false;
            this.GridControl1.BackgroundColor = Color.DimGray;
            this.GridControl1.Dock = DockStyle.Fill;
            this.GridControl1.Location = new Point(0, 0);
            this.GridControl1.MinimumSize = new Size(644, 500);
            this.GridControl1.MinorDivisions = true;
            this.GridControl1.Name = "GridControl1";
            this.GridControl1.Size = new Size(722, 500);
            this.GridControl1.TabIndex = 0;
            this.GridControl1.XMaxRange_ms = double.NaN;
            this.GridControl1.YMaxRange_uV = double.NaN;
            // 
            // GridDisplayGui
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.MinimumSize = new Size(722, 528);
            this.Name = "GridDisplayGui";
            this.Size = new Size(722, 527);
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public GridDisplayGui() {
        }

        public GridDisplayGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic) {

            // Any failure during construction, including nodeLogic not being a GridDisplayNode, is
            // logged and then rethrown with the source, message and stack trace folded into one
            // message.
            try {

                logic = (GridDisplayNode)nodeLogic;

                // write all your gui initialization here
                InitializeComponent();
                ResizeRedraw = true;

                // Must come after InitializeComponent, since SetSettings_OnGuiThread returns
                // without effect while GridControl1 is null.
                SetSettings();
                GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;
                GridControl1.FireSettingsChanged += UpdateLogicSettings;
            }
            catch (Exception ex) {
                PDebug.Tag(this, ex.ToString());
                throw new Exception(ex.Source + "\nDisplay all channels\n" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the new chart background and repaints at once, so the change shows without
        /// waiting for new data.
        /// </summary>
        public void UpdateChartColors(Color color) {
            GridControl1.BackgroundColor = color;
            GridControl1.RepaintGridControl();
        }

        /// <summary>
        /// Copies the control's current values into the node settings under ssLock, then notifies
        /// listeners and redraws with the new ranges.
        /// </summary>
        private void UpdateLogicSettings() {
            lock (logic.ssLock) {

                logic.settings.AutoScale = GridControl1.AutoScaleCheckBoxSetting;
                logic.settings.AutoScaleOnce = GridControl1.AutoScaleOnce;
                logic.settings.YMaxRange_uV = GridControl1.YMaxRange_uV;
                logic.settings.XMaxRange_ms = GridControl1.XMaxRange_ms;
                logic.settings.MinorDivisions = GridControl1.MinorDivisions;
            }
            FireSettingsChanged();
            UpdateDisplay_OnGuiThread();
        }

        #region MustOverride methods

        protected override void SetSettings_OnGuiThread() {
            if (GridControl1 == null) {
                return;
            }
            lock (logic.ssLock) {
                if (logic == null || logic.settings == null) {
                    return;
                }
                GridControl1.YMaxRange_uV = logic.settings.YMaxRange_uV;
                GridControl1.XMaxRange_ms = logic.settings.XMaxRange_ms;
                GridControl1.MinorDivisions = logic.settings.MinorDivisions;
            }
        }

        protected override void FlushModifications_OnGuiThread() {
            GridControl1.FlushModifications();
        }

        protected override void UpdateDisplay_OnGuiThread() {
            DataBlockFifo incomingBufferBlock;
            int nChannels,
                blockLength_Points;
            double[] horizontalAxisRange;
            int nPointsFilled;

            lock (logic.incomingDataLock) {

                incomingBufferBlock = ((GridDisplayNode)nodeLogic).Fifo;
                if (incomingBufferBlock == null || incomingBufferBlock.BufferLength == 0) {
                    return;
                }
                nChannels = incomingBufferBlock.NumChannels;
                blockLength_Points = incomingBufferBlock.NumTotalBufferPoints;

                horizontalAxisRange = incomingBufferBlock.GetFifoXVals();
            }

            lock (logic.ssLock) {
                // Number of points that fit the horizontal range: 500 ms at 20000 Hz gives 0.5 ×
                // 20000 = 10000, and the cast truncates any fraction.
                nPointsFilled = (int)((logic.settings.XMaxRange_ms / 1000.0) * logic.settings.SamplingFreq_Hz);
            }

            try {

                double[][] plotData = new double[nChannels][];
                double[] plotDataY;
                int maxPointsFilled;

                for (uint i = 0; i < nChannels; i++) {

                    lock (logic.ssLock) {
                        // Inactive channels leave their entry in plotData null; ActiveChannels_ref
                        // must hold at least nChannels flags.
                        if (!logic.settings.ActiveChannels_ref[i]) {
                            continue;
                        }
                    }

                    lock (logic.incomingDataLock) {
                        plotDataY = incomingBufferBlock.GetFifoYVals(i);
                    }

                    // if we get data less than nPoints then only NumberOfPoints space filled
                    if (blockLength_Points < nPointsFilled) {
                        maxPointsFilled = blockLength_Points;
                    }
                    else {
                        maxPointsFilled = nPointsFilled;
                    }

                    plotData[i] = plotDataY;
                    for (int j = 0; j < maxPointsFilled && j < plotDataY.Length; j++) {
                        // Scaling by 1000 writes into the array that GetFifoYVals returned.
                        plotData[i][j] *= 1000;
                    }
                }

                // The FIFO's own ActiveChannels goes to the control here, not the settings' flags
                // checked above.
                GridControl1.PlotData(horizontalAxisRange, plotData, incomingBufferBlock.ActiveChannels, nPointsFilled, blockLength_Points);
            }
            catch (Exception ex) {
                // Rethrows with only the message, so the inner stack trace is not kept.
                throw new Exception("Display All Channels: Problem in UpdateDisplay_onGuiThread()...\n" + ex.Message);
            }
        }

        #endregion
    }
}
