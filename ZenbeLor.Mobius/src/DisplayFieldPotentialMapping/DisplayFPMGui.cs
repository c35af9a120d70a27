/*
 * Shows the field potential map: every active channel's latest raw trace, in uV, in its pane of
 * the 8 by 8 channel grid. The grid's toolbar changes are copied into the node's settings, and the
 * node's autoscale values are applied back through SetSettings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;
using ZenbeLor.Mobius.Nodes.Gui;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.DisplayFieldPotentialMapping
{
    /// <summary>
    /// Holds one field for the grid and one for its node; every read of node state below takes the
    /// node's incomingDataLock or ssLock.
    /// </summary>
    public class DisplayFPMGui : BaseNodeGui
    {
        private GridControl GridControl1;
        private DisplayFPMNode logic;

        private void InitializeComponent()
        {
            this.GridControl1 = new GridControl();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.GridControl1);
            this.contentPanel.Size = new System.Drawing.Size(732, 500);
            // 
            // GridControl1
            // 
            this.GridControl1.AutoScaleCheckBoxSetting = false;
            this.GridControl1.BackgroundColor = System.Drawing.Color.Black;
            this.GridControl1.Dock = DockStyle.Fill;
            this.GridControl1.Location = new System.Drawing.Point(0, 0);
            this.GridControl1.MinimumSize = new System.Drawing.Size(200, 100);
            this.GridControl1.MinorDivisions = true;
            this.GridControl1.Name = "GridControl1";
            this.GridControl1.Size = new System.Drawing.Size(732, 500);
            this.GridControl1.TabIndex = 0;
            this.GridControl1.XMaxRange_ms = double.NaN;
            this.GridControl1.YMaxRange_uV = double.NaN;
            // 
            // DisplayFPMGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(200, 100);
            this.Name = "DisplayFPMGui";
            this.Size = new System.Drawing.Size(732, 527);
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Leaves logic and GridControl1 null, which SetSettings_OnGuiThread checks for.
        /// </summary>
        public DisplayFPMGui() { }

        public DisplayFPMGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            try
            {
                // A node of another type throws here; the catch below logs it and rethrows one
                // Exception whose text joins the source, message and stack trace.
                logic = (DisplayFPMNode)nodeLogic;
                InitializeComponent();

                ResizeRedraw = true;
                // Runs before UpdateLogicSettings is attached, so loading the node's values into
                // the grid does not go through that handler.
                SetSettings();
                GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;
                GridControl1.FireSettingsChanged += new GridControl.SettingsChangedDelegate(UpdateLogicSettings);
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.ToString());
                throw new Exception(ex.Source + "\nDisplay field potential map\n" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        public void UpdateChartColors(Color color)
        {
            GridControl1.BackgroundColor = color;
            // Forces a repaint so the new color shows.
            GridControl1.RepaintGridControl();
        }

        /// <summary>
        /// Copies the user's scaling into the node's settings, lets the node autoscale if asked,
        /// and marks the protocol as changed.
        /// </summary>
        private void UpdateLogicSettings()
        {
            // The lock is released before UpdateAutoScaleSettings, which takes ssLock itself. With
            // AutoScale or AutoScaleOnce set, that call overwrites these ranges and calls
            // SetSettings, which pushes them back into the grid.
            lock (logic.ssLock)
            {
                logic.settings.AutoScale = GridControl1.AutoScaleCheckBoxSetting;
                logic.settings.AutoScaleOnce = GridControl1.AutoScaleOnce;
                logic.settings.YMaxRange_uV = GridControl1.YMaxRange_uV;
                logic.settings.XMaxRange_ms = GridControl1.XMaxRange_ms;
                logic.settings.MinorDivisions = GridControl1.MinorDivisions;
            }
            logic.UpdateAutoScaleSettings();

            FireSettingsChanged();
            UpdateDisplay_OnGuiThread();
        }

        protected override void SetSettings_OnGuiThread()
        {
            if (GridControl1 == null || logic == null)
                return;

            lock (logic.ssLock)
            {
                if (logic.settings == null)
                    return;

                GridControl1.YMaxRange_uV = logic.settings.YMaxRange_uV;
                GridControl1.XMaxRange_ms = logic.settings.XMaxRange_ms;
                GridControl1.MinorDivisions = logic.settings.MinorDivisions;
            }
        }

        protected override void FlushModifications_OnGuiThread()
        {
            GridControl1.FlushModifications();
        }

        /// <summary>
        /// Takes the FIFO's time values and each active channel's values, scales the shown part
        /// from mV to uV and hands them to the grid.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            DataBlockFifo fifo;
            int nChannels, nTotalPoints;
            double[] xVals;

            // The fifo reference, its sizes and its x values are taken together under one lock, so
            // they describe the same buffer state.
            lock (logic.incomingDataLock)
            {
                fifo = logic.Fifo;
                if (fifo == null || fifo.BufferLength == 0)
                    return;
                nChannels = fifo.NumChannels;
                nTotalPoints = fifo.NumTotalBufferPoints;
                xVals = fifo.GetFifoXVals();
            }

            int nDispPoints;
            bool[] activeChannels;
            lock (logic.ssLock)
            {
                // Number of points that cover the x range: 500 ms at 20000 Hz gives 0.5 * 20000 =
                // 10000. The cast truncates any fraction.
                nDispPoints = (int)((logic.settings.XMaxRange_ms / 1000.0) * logic.settings.SamplingFreq_Hz);
                // Reference taken from the last block; null means every channel is drawn.
                activeChannels = logic.settings.ActiveChannels_ref;
            }

            // Entries of skipped channels stay null.
            double[][] yVals = new double[nChannels][];
            for (uint i = 0; i < nChannels; i++)
            {
                if (activeChannels != null && !activeChannels[i])
                    continue;
                lock (logic.incomingDataLock)
                {
                    yVals[i] = fifo.GetFifoYVals(i);
                }
                // Only the first min(nTotalPoints, nDispPoints) values are multiplied by 1e3. With
                // 15000 buffered and 10000 shown, that is indices 0..9999.
                int nValuesToConvert = Math.Min(nTotalPoints, nDispPoints);
                for (int j = 0; j < nValuesToConvert && j < yVals[i].Length; j++)
                    yVals[i][j] *= 1e3;
            }

            GridControl1.PlotData(xVals, yVals, activeChannels, nDispPoints, nTotalPoints);
        }
    }
}
