/*
 * Shows a GridDisplayNode's buffered channel data in a grid of 64 plots and keeps the grid's view
 * settings in step with the node. Settings flow both ways: SetSettings_OnGuiThread copies ranges
 * from the node into GridControl1, and the control's FireSettingsChanged callback copies them back
 * through UpdateLogicSettings, which then redraws. A redraw takes a snapshot of the FIFO under
 * incomingDataLock and reads the display length and active channels under ssLock. It then
 * multiplies the active channels' values by 1000 and plots them. When shared thresholds are
 * supplied, they are pushed into the control with the same factor of 1000.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class GridDisplayGui : BaseNodeGui
    {
        /// <summary>
        /// Number of threshold slots written by UpdateThresholdValues, indexes 0 to 63.
        /// </summary>
        private const int nPlots = 64;
        private System.ComponentModel.IContainer components;
        private ToolTip GridToolTip;
        private GridControl GridControl1;

        /// <summary>
        /// The ranges start as NaN and are overwritten from the node settings by
        /// SetSettings_OnGuiThread.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.GridToolTip = new ToolTip(this.components);
            this.GridControl1 = new GridControl();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.GridControl1);
            this.contentPanel.Size = new System.Drawing.Size(1012, 591);
            // 
            // GridToolTip
            // 
            this.GridToolTip.AutomaticDelay = 250;
            this.GridToolTip.ShowAlways = true;
            // 
            // GridControl1
            // 
            this.GridControl1.AutoScaleCheckBoxSetting = false;
            this.GridControl1.BackgroundColor = System.Drawing.Color.DimGray;
            this.GridControl1.Dock = DockStyle.Fill;
            this.GridControl1.HighlightChannelCol = 0;
            this.GridControl1.HighlightChannelRow = 0;
            this.GridControl1.Location = new System.Drawing.Point(0, 0);
            this.GridControl1.MinimumSize = new System.Drawing.Size(200, 100);
            this.GridControl1.MinorDivisions = true;
            this.GridControl1.Name = "GridControl1";
            this.GridControl1.SharedThresholds = null;
            this.GridControl1.Size = new System.Drawing.Size(1012, 591);
            this.GridControl1.TabIndex = 0;
            this.GridControl1.XMaxRange_ms = Double.NaN;
            this.GridControl1.YMaxRange_uV = Double.NaN;
            // 
            // GridDisplayGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(200, 100);
            this.Name = "GridDisplayGui";
            this.Size = new System.Drawing.Size(1012, 618);
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Private Members
        private GridDisplayNode logic;
        /// <summary>
        /// Null unless the two-argument constructor is used; every threshold update is skipped
        /// while it is null.
        /// </summary>
        private ISharedThresholds sharedThresholds;
        #endregion

        #region Constructor

        // The constructor with no arguments is required for the Visual Studio Designer to work.
        public GridDisplayGui() { }

        // Constructor
        public GridDisplayGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            try
            {
                logic = (GridDisplayNode)nodeLogic;
                InitializeComponent();

                this.ResizeRedraw = true;
                SetSettings();
                // Runs after SetSettings and replaces the designer's DimGray with the protocol's
                // chart colour.
                this.GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;
                // From here on, range changes made in the control reach the node through
                // UpdateLogicSettings.
                this.GridControl1.FireSettingsChanged += UpdateLogicSettings;
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.ToString());
                // The new exception carries the original's source, message and stack trace as text
                // only; the original is not attached as InnerException.
                throw new Exception(ex.Source + "\n" + "Display all channels\n" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        public GridDisplayGui(BaseNodeLogic nodeLogic, ISharedThresholds sharedThresholds)
            : base(nodeLogic)
        {
            try
            {
                logic = (GridDisplayNode)nodeLogic;
                // The field is assigned before SetSettings, so SetSettings_OnGuiThread already
                // pushes the thresholds into the control.
                this.sharedThresholds = sharedThresholds;
                InitializeComponent();

                this.ResizeRedraw = true;
                SetSettings();
                this.GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;
                this.GridControl1.FireSettingsChanged += UpdateLogicSettings;
                GridControl1.SharedThresholds = sharedThresholds;
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.ToString());
                throw new Exception(ex.Source + "\n" + "Display all channels\n" + ex.Message + "\n" + ex.StackTrace);
            }
        }
        #endregion

        #region Event Handlers
        public void UpdateChartColors(Color color)
        {
            GridControl1.BackgroundColor = color;
            // Changing the colour alone does not redraw the control; this call repaints it.
            GridControl1.RepaintGridControl();
        }
        #endregion

        #region GUI Updating
        private void UpdateLogicSettings()
        {
            // All five values are copied in one lock so the node sees a consistent set; the event
            // and the redraw run after the lock is released.
            lock (logic.ssLock)
            {
                logic.settings.AutoScale = GridControl1.AutoScaleCheckBoxSetting;
                logic.settings.AutoScaleOnce = GridControl1.AutoScaleOnce;
                logic.settings.YMaxRange_uV = GridControl1.YMaxRange_uV;
                logic.settings.XMaxRange_ms = GridControl1.XMaxRange_ms;
                logic.settings.MinorDivisions = GridControl1.MinorDivisions;
            }

            FireSettingsChanged();
            UpdateDisplay_OnGuiThread();
        }
        
        /// <summary>
        /// GUI thread driver for updating view settings
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            // GridControl1 is null after the parameterless constructor, which never calls
            // InitializeComponent.
            if (GridControl1 == null)
                return;

            lock (logic.ssLock)
            {
                if (logic == null || logic.settings == null)
                    return;

                GridControl1.YMaxRange_uV = logic.settings.YMaxRange_uV;
                GridControl1.XMaxRange_ms = logic.settings.XMaxRange_ms;
                GridControl1.MinorDivisions = logic.settings.MinorDivisions;
            }

            if (sharedThresholds != null)
                UpdateThresholdValues();
        }

        /// <summary>
        /// Redisplay data that is stored in the GUI
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            GridControl1.FlushModifications();
        }

        /// <summary>
        /// GUI thread driver for refreshing the display
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            int nChannels; // number of channels in the data block
            int nTotalPoints; // total number of data points in the arrays yValuesArray and xValuesArray
            double[] filteredXValues;

            DataBlockFifo dataFifo;

            // Only the FIFO reference and its sizes are read here. An empty or missing FIFO
            // returns without drawing.
            lock (logic.incomingDataLock)
            {
                dataFifo = ((GridDisplayNode)nodeLogic).Fifo; // store the reference temporarily
                if (dataFifo == null || dataFifo.BufferLength == 0)
                    return;
                nChannels = dataFifo.NumChannels;
                nTotalPoints = dataFifo.NumTotalBufferPoints;
                filteredXValues = dataFifo.GetFifoXVals();
                
            }
            #region Get Some Settings
            int nDispPoints;
            lock (logic.ssLock)
            {
                // Display length in samples. For example, 500 ms at 20000 Hz gives 0.5 × 20000 =
                // 10000 points; the cast drops any fraction.
                nDispPoints = (int)((logic.settings.XMaxRange_ms / 1000.0) * logic.settings.SamplingFreq_Hz);
            }
            #endregion
            // Entries for inactive channels stay null. PlotData receives the active flags together
            // with them.
            double[][] filteredYValues = new double[nChannels][];

            try
            {
                #region Get Filtered YValues

                for (uint i = 0; i < nChannels; i++ )
                {
                    // In this method ssLock and incomingDataLock are always taken one after the
                    // other, never one inside the other.
                    lock (logic.ssLock)
                    {
                        if (!logic.settings.ActiveChannels_ref[i])
                        {
                            continue;
                        }
                    }
                    lock (logic.incomingDataLock)
                    {
                        filteredYValues[i] = dataFifo.GetFifoYVals(i);
                    }

                    // Only the points that will be shown are scaled. With 30000 buffered and 10000
                    // displayed, the first 10000 values of the returned array are multiplied by
                    // 1000 in place.
                    int nValuesToConvert = 0;
                    if (nTotalPoints < nDispPoints)
                        nValuesToConvert = nTotalPoints;
                    else
                        nValuesToConvert = nDispPoints;

                    for (int j = 0; j < nValuesToConvert && j < filteredYValues[i].Length; j++)
                        filteredYValues[i][j] *= 1e3;
                }
                #endregion

                lock (logic.ssLock)
                {
                    #region Dispaly Result
                    // Runs under ssLock because ActiveChannels_ref is the settings array itself
                    // and is passed to the control.
                    GridControl1.PlotData(filteredXValues, filteredYValues, logic.settings.ActiveChannels_ref, nDispPoints, nTotalPoints);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception's type and stack trace are
                // dropped.
                throw new Exception("Display All Channels: Problem in UpdateDisplay_onGuiThread()...\n" + ex.Message);
            }
        }

        public void UpdateThresholdValues()
        {
            if (GridControl1 == null || sharedThresholds == null)
                return;
            // Thresholds are scaled by 1000, the same factor as the sample values. For example,
            // 0.05 becomes 50. The display is refreshed once, after all 128 values are set.
            for (int i = 0; i < nPlots; i++)
                GridControl1.SetPosThreshold(i,
                    sharedThresholds.GetPosThreshold_mV(i) * 1e3);
            for (int i = 0; i < nPlots; i++)
                GridControl1.SetNegThreshold(i,
                    sharedThresholds.GetNegThreshold_mV(i) * 1e3);
            GridControl1.UpdateDisplay();
        }

        public void SubscribeToGridChannelClick(GridControl.UpdateValue method)
        {
            // Lets other components receive the grid's channel-click notifications.
            this.GridControl1.ChannelChange += method;
        }

        public void HighlightChannel(int channel)
        {
            // Converts a channel number into a row-major grid cell. With 8 columns, channel 19
            // gives row 19 / 8 = 2 and column 19 − 16 = 3.
            this.GridControl1.HighlightChannelRow = channel / Magic.Probe.NumCols;
            this.GridControl1.HighlightChannelCol = channel - (this.GridControl1.HighlightChannelRow * Magic.Probe.NumCols);
            this.GridControl1.UpdateDisplay();
        }
        #endregion
    }
}
