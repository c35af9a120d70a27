using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Nodes.Gui;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.GridDisplay4x4
{
    public partial class GridDisplay4x4Gui : BaseNodeGui
    {
        const int nPlots = 64;
        private GridDisplay4x4Node logic;
        private ISharedThresholds sharedThresholds = null;

        public GridDisplay4x4Gui()
        {
        }

        public GridDisplay4x4Gui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            try
            {
                logic = (GridDisplay4x4Node)nodeLogic;
                InitializeComponent();

                ResizeRedraw = true;

                this.SetSettings();

                GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;

                // Register for user scaling change requests from the display.
                this.GridControl1.FireSettingsChanged += new ZenbeLor.Mobius.Logic.Gui.Common.Grid4x4Control.SettingsChangedDelegate(this.UpdateLogicSettings);

            }
            catch (Exception e)
            {
                PDebug.Tag(this, e.ToString());
                throw new Exception(e.Source + "\nDisplay all channels\n" +
                                    e.Message + "\n" + e.StackTrace);
            }
        }

        public GridDisplay4x4Gui(BaseNodeLogic nodeLogic, ISharedThresholds sharedThresholds)
            : base(nodeLogic) 
        {
            try
            {
                logic = (GridDisplay4x4Node)nodeLogic;
                this.sharedThresholds = sharedThresholds;

                InitializeComponent();

                ResizeRedraw = true;

                this.SetSettings();

                GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;

                // Register for user scaling change requests from the display.
                this.GridControl1.FireSettingsChanged += new ZenbeLor.Mobius.Logic.Gui.Common.Grid4x4Control.SettingsChangedDelegate(this.UpdateLogicSettings);

                GridControl1.SharedThresholds = sharedThresholds;
            }
            catch (Exception e)
            {
                PDebug.Tag(this, e.ToString());
                throw new Exception(e.Source + "\nDisplay all channels\n" +
                                    e.Message + "\n" + e.StackTrace);
            }
        }

        public void UpdateChartColors(System.Drawing.Color color)
        {
            GridControl1.BackgroundColor = color;
            GridControl1.RepaintGridControl();
        }

        /// <summary>
        /// Called from the GUI EventHandler method when the user request to change
        /// scaling occurs.  Copies the current GUI settings into the node logic 
        /// so the logic/protocol parts of the application is aware of all scaling 
        /// parameters.
        /// </summary>
        private void UpdateLogicSettings()
        {
            // Have to get a copy of the current settings lock here because both 
            // the GUI and the ourselves are running on difference threads and 
            // modifying the same state.

            lock (logic.ssLock)
            {
                logic.settings.AutoScale = this.GridControl1.AutoScaleCheckBoxSetting;
                logic.settings.AutoScaleOnce = this.GridControl1.AutoScaleOnce;

                logic.settings.YMaxRange_uV = this.GridControl1.YMaxRange_uV;
                logic.settings.XMaxRange_ms = this.GridControl1.XMaxRange_ms;

                logic.settings.MinorDivisions = this.GridControl1.MinorDivisions;

                logic.settings.InitialChannel = this.GridControl1.InitialChannel;
                // Update the logic's low level autoscale parameters in case it needs to be turned on.
                logic.UpdateAutoScaleSettings();
            }

            // Trigger updating the protocol file so if it is saved later, the current display
            // settings will be reflected in the file.
            FireSettingsChanged();

            // Flush any display modifications to the GUI prior to attempting to draw and updated plot.
            this.UpdateDisplay_OnGuiThread();
        }

        protected override void SetSettings_OnGuiThread()
        {
            if (GridControl1 == null)
            {
                return;
            }

            lock (logic.ssLock)
            {
                // Need to ignore an attempt to set the GUI from node data when 
                // the entire protocol is being shutdown.  For the first protocol (or restart?)
                // logic is still null.  On protocol destruction the logic is still intact, but
                // the settings object is null.
                if (logic == null || logic.settings == null)
                {
                    return;
                }

                GridControl1.YMaxRange_uV = logic.settings.YMaxRange_uV;
                GridControl1.XMaxRange_ms = logic.settings.XMaxRange_ms;
                GridControl1.MinorDivisions = logic.settings.MinorDivisions;

                GridControl1.InitialChannel = logic.settings.InitialChannel;
            }

            if (sharedThresholds != null)
            {
                UpdateThresholdValues();
            }
        }

        protected override void FlushModifications_OnGuiThread()
        {
            GridControl1.FlushModifications();
        }

		//Draw display
        protected override void UpdateDisplay_OnGuiThread()
        {
            DataBlockFifo inputFifo;

            int buffLen, nTotalBuffPnts;
            double[] xVals;

            // Display All Channels only displays 
            // some number of milliseconds.  This value can be set
            // on a protocol by protocol basis in the settings file.
            // Default value is 500 ms.

            int plotLen;
            lock (logic.incomingDataLock)
            {
                // Display All Channels has a reference to an input FIFO object.
                // Get that object.
                inputFifo = ((GridDisplay4x4Node)nodeLogic).Fifo;

                if (inputFifo == null || inputFifo.BufferLength == 0)
                {
                    return;
                }
            
                // Get the relevant FIFO object and use it to get the X and Y values we need
                // to plot.

                // buffLen -  number of channels in the FIFO.  
                // We need to plot some number of ms worth of data starting with the most
                // recently acquired point.
                buffLen = inputFifo.NumChannels;
            

                // The "tail" of the FIFO is the location of the most recently arrived
                // point in the array for any given channel.  Filling works from the 
                // beginning of the array (index zero) which holds the FIRST bit of
                // data to arrive, to the end of the array which marks the end of the 
                // arrays and holds the LAST data point collected.
                nTotalBuffPnts = inputFifo.NumTotalBufferPoints;

                // We'll pass in the X values here since they're always the same.
                xVals = inputFifo.GetFifoXVals();             
            }

            // Determine how much data we actually need to display from the user settings. 
            lock (logic.ssLock)
            {
                plotLen = (int)((logic.settings.XMaxRange_ms / 1000.0) * logic.settings.SamplingFreq_Hz);
            }

            // Get yVals from the fifo, limited to the displayed range, and
            // pass them to the display object.
            try
            {
                // Get the Y values - This is a jagged array.
                double[][] yVals = new double[buffLen][];
                for (uint chanNum = 0; chanNum < buffLen; chanNum++)
                {
                    lock (logic.ssLock)
                    {
                        if (!logic.settings.ActiveChannels_ref[chanNum])
                            continue;
                    }
                    // Get the entire thing here, limit array length after boundary checks.
                    double[] yValsCopy;

                    lock (logic.incomingDataLock)
                    {
                        yValsCopy = inputFifo.GetFifoYVals(chanNum);
                    }

                    int usedBuffLen = 0;
                    if (nTotalBuffPnts < plotLen)
                    {
                        usedBuffLen = nTotalBuffPnts;
                    }
                    else
                    {
                        usedBuffLen = plotLen;
                    }

                    yVals[chanNum] = yValsCopy;

                    // Scale all yVals to microvolts. This was previously done in the MobiusNI driver.
                    for (int x = 0; x < usedBuffLen && x < yValsCopy.Length; x++)
                    {
                        yVals[chanNum][x] *= 1000;
                    }
                }

                lock (logic.ssLock)
                {
                    GridControl1.PlotData(xVals, yVals, logic.settings.ActiveChannels_ref, plotLen, nTotalBuffPnts);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Display All Channels: Problem in UpdateDisplay_onGuiThread()...\n" + e.Message);
            }
        }
        public void UpdateThresholdValues()
        {
            if(GridControl1 == null || sharedThresholds == null)
            {
                return;
            }

            //multiply by 1000 to display in uV
            for (int i = 0; i < nPlots; i++)
            {
                GridControl1.SetPosThreshold(i, sharedThresholds.GetPosThreshold_mV(i) * 1000);
            }

            for (int i = 0; i < nPlots; i++)
            {
                GridControl1.SetNegThreshold(i, sharedThresholds.GetNegThreshold_mV(i) * 1000);
            }

            GridControl1.UpdateDisplay();
        }

        public void HighlightChannel(int channel)
        {
            GridControl1.HighlightChannelRow = (int)(channel/8d);
            GridControl1.HighlightChannelCol = channel - GridControl1.HighlightChannelRow * 8;
            GridControl1.UpdateDisplay();
        }
    }
}
