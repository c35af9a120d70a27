/*
 * Shows a GridDisplay2x8Node's channels as a 2-row by 8-column grid of plots and keeps the node's
 * settings and the grid control in step. SetSettings_OnGuiThread copies the stored ranges into the
 * control, and when the control raises FireSettingsChanged, UpdateLogicSettings writes its values
 * back under ssLock and redraws. UpdateDisplay_OnGuiThread takes the node's fifo under
 * incomingDataLock, multiplies each active channel's samples by 1000 and hands them to the control
 * with a point count derived from the time window and sampling rate. When shared thresholds are
 * given, they are copied into the control for each plot index.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Nodes.Gui;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.GridDisplay2x8
{
   public class GridDisplay2x8Gui : BaseNodeGui
   {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolTip GridToolTip;
    /// <summary>
    /// Loop count for copying thresholds in UpdateThresholdValues, covering plot indices 0 to 63.
    /// </summary>
    const int nPlots = 64;
      // Misc ---------------------------------------
      private GridDisplay2x8Node logic;
      /// <summary>
      /// Set only by the two-argument constructor; while it stays null, threshold copying is
      /// skipped.
      /// </summary>
      private ISharedThresholds sharedThresholds;

    private Logic.Gui.Common.Grid2x8Control GridControl1;
//========================================================================================
    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.GridToolTip = new System.Windows.Forms.ToolTip(this.components);
        this.GridControl1 = new ZenbeLor.Mobius.Logic.Gui.Common.Grid2x8Control();
        this.contentPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // contentPanel
        // 
        this.contentPanel.Controls.Add(this.GridControl1);
        this.contentPanel.Size = new System.Drawing.Size(400, 148);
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
        this.GridControl1.MinimumSize = new System.Drawing.Size(10, 10);
        this.GridControl1.MinorDivisions = true;
        this.GridControl1.Name = "GridControl1";
        this.GridControl1.NumGridCols = 8;
        this.GridControl1.NumGridRows = 2;
        this.GridControl1.SharedThresholds = null;
        this.GridControl1.Size = new System.Drawing.Size(400, 148);
        this.GridControl1.TabIndex = 0;
        this.GridControl1.XMaxRange_ms = double.NaN;
        this.GridControl1.YMaxRange_uV = double.NaN;
        // 
        // GridDisplay2x8Gui
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.MinimumSize = new System.Drawing.Size(400, 175);
        this.Name = "GridDisplay2x8Gui";
        this.Size = new System.Drawing.Size(400, 175);
        this.contentPanel.ResumeLayout(false);
        this.ResumeLayout(false);

    }
    #endregion
    //====================================================================================

         public GridDisplay2x8Gui()
      {
      }
      public GridDisplay2x8Gui(BaseNodeLogic nodeLogic)
         : base(nodeLogic)
      {
     
            try
            {

            // The cast fails for any other node type, and that error is caught and rewrapped
            // below. logic must be set before SetSettings, whose GUI-thread part reads
            // logic.settings.
            logic = (GridDisplay2x8Node)nodeLogic;

            // The control has to exist before SetSettings, since SetSettings_OnGuiThread returns
            // early while GridControl1 is null.
            InitializeComponent();

            ResizeRedraw = true;
            SetSettings();
            GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;
            // From here on, edits made in the grid flow back into the node through
            // UpdateLogicSettings.
            GridControl1.FireSettingsChanged += new Logic.Gui.Common.Grid2x8Control.SettingsChangedDelegate(UpdateLogicSettings);
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.ToString());
                // Only the text of the original exception survives: its source, a "Display all
                // channels" label, its message and its stack trace. Its type is lost.
                throw new Exception(ex.Source + "\nDisplay all channels\n" + ex.Message + "\n" + ex.StackTrace);
            }

      }
        public GridDisplay2x8Gui(BaseNodeLogic nodeLogic, ISharedThresholds sharedThresholds)
            : base(nodeLogic)
        {

            try
            {

                logic = (GridDisplay2x8Node)nodeLogic;
                // Stored before SetSettings, so the thresholds are already copied into the grid
                // during construction.
                this.sharedThresholds = sharedThresholds;

                InitializeComponent();

                ResizeRedraw = true;
                SetSettings();
                GridControl1.BackgroundColor = logic.ProtocolSettings.ChartBackColor;
                GridControl1.FireSettingsChanged += new Logic.Gui.Common.Grid2x8Control.SettingsChangedDelegate(UpdateLogicSettings);
                GridControl1.SharedThresholds = sharedThresholds;
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.ToString());
                throw new Exception(ex.Source + "\nDisplay all channels\n" + ex.Message + "\n" + ex.StackTrace);
            }

        }
   //====================================================================================
        public void UpdateChartColors(Color color)
        {
            GridControl1.BackgroundColor = color;
            GridControl1.RepaintGridControl();
        }
   //====================================================================================
      private void UpdateLogicSettings()
      {
            // Every field is written under ssLock, the same lock the display pass holds while
            // reading settings, so a redraw never sees a half-updated set. UpdateAutoScaleSettings
            // also runs inside it.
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

            // Listeners are notified only after the lock is released, and the plot is then redrawn
            // at once with the new ranges.
            FireSettingsChanged();
            UpdateDisplay_OnGuiThread();
      }
    //====================================================================================
      protected override void SetSettings_OnGuiThread()
      {
         if ( GridControl1 == null )
         {
            return;
         }

        // Set the logic dependent  settings
        lock ( logic.ssLock )
         {
           if ( logic == null  ||  logic.settings == null )
            {
               return;
            }

        // Only these four values are pushed into the control, so its auto-scale flags are left as
        // they are.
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
    //====================================================================================
      protected override void FlushModifications_OnGuiThread()
      {
         GridControl1.FlushModifications();
      }
   //========================================================================================
      protected override void UpdateDisplay_OnGuiThread()
      {
            // Checks
         if (GridControl1 == null)
         {
            return;
         }

         DataBlockFifo fifo;
         Int32 numChannels;
         Int32 numTotalBufferPoints;

         double[] xvals;

         lock (logic.incomingDataLock)
         {
             fifo = ((GridDisplay2x8Node)nodeLogic).Fifo;
             if (fifo == null || fifo.BufferLength == 0)
             {
                 return;
             }

             // Get the time axis data
             numChannels = fifo.NumChannels;
             // The counts and x values are read together under incomingDataLock. The per-channel y
             // values are read later, each under its own lock.
             numTotalBufferPoints = fifo.NumTotalBufferPoints;
             xvals = fifo.GetFifoXVals();
         }
         // Get the number of points to plot
         int numPlotPoints;
         lock (logic.ssLock)
         {
             // The window length in samples is truncated by the cast. For example, 200 ms at 10000
             // Hz gives 200 / 1000 * 10000 = 2000 points.
             numPlotPoints = (int)(logic.settings.XMaxRange_ms / 1000.0 * logic.settings.SamplingFreq_Hz);
         }



     try
     {

        // Allocate
        Double[][] yData = new Double[numChannels][];
        // Channels that are not active leave yData[ch] null. PlotData also receives
        // ActiveChannels_ref, so it can tell which entries to skip.
        for ( uint ch = 0; ch < numChannels; ch++ )
        {
               // (A) Check that this channel has been enabled
               lock (logic.ssLock)
               {
                   if (!logic.settings.ActiveChannels_ref[ch])
                   {
                       continue;
                   }
               }


               // (B) Extract the data for this channel
               Double[] ydata;
               lock (logic.incomingDataLock)
               {
                   ydata = fifo.GetFifoYVals(ch);
               }

               // (C) Convert the data for this channel ()
               Int32 numChannelPointsToPlot = 0;
               // The count to scale is the smaller of what is buffered and what the window holds.
               // For example, 1500 buffered points against a 2000-point window scales 1500.
               if (numTotalBufferPoints < numPlotPoints)
               {
                  numChannelPointsToPlot = numTotalBufferPoints;
               }
               else
               {
                  numChannelPointsToPlot = numPlotPoints;
               }
               // This stores the array that GetFifoYVals returned, so the loop below scales that
               // same array.
               yData[ch] = ydata;
               // The loop is also bounded by ydata.Length, so a short channel array cannot be
               // overrun.
               for ( Int32 index = 0; index < numChannelPointsToPlot  &&  index < ydata.Length; index++ )
               {
                   yData[ch][index] = yData[ch][index] * 1000;
               }
        }

        //  Plot (scopegraph expects these double arrays in the unit of mV)
            // We will this method rather than ValuesArePacked so  
                // we will not have to worry where a plot started

           lock ( logic.ssLock )
           {
             GridControl1.PlotData(xvals, yData, logic.settings.ActiveChannels_ref, numPlotPoints, numTotalBufferPoints);
          }
     }
     catch (Exception ex)
     {
         // Only the message of the inner exception is kept in the new one.
         throw new Exception("Display All Channels: Problem in UpdateDisplay_onGuiThread()...\n" + ex.Message);
       }
      
    //=========
      }

        //=======================================================================================
    public void UpdateThresholdValues()
    {
        // This method is used to update the threshold values in the grid display

        if ((GridControl1 == null) || (sharedThresholds == null))
        {
            return;
        }

        // Positive thresholds
        for (int i = 0; i < nPlots; i++)
        {
            // Each threshold is multiplied by the same factor of 1000 that is applied to the
            // sample data, so lines and traces share one scale.
            GridControl1.SetPosThreshold(i, sharedThresholds.GetPosThreshold_mV(i) * 1000);
        }

        // Negative thresholds
        for (int i = 0; i < nPlots; i++)
        {
            GridControl1.SetNegThreshold(i, sharedThresholds.GetNegThreshold_mV(i) * 1000);
        }
        // The grid is redrawn once, after all 128 threshold values have been set.
        GridControl1.UpdateDisplay();
    }

        //=====================================================================
        public void HighlightChannel(int channel)
        {

            // The channel is split into a row and a column of width 8. For example, channel 11
            // gives 11 / 8.0 = 1.375, which truncates to row 1, and then column 11 - 8 = 3.
            GridControl1.HighlightChannelRow = (int)(channel / 8.0);
            GridControl1.HighlightChannelCol = channel - (GridControl1.HighlightChannelRow * 8);
            GridControl1.UpdateDisplay();
        }
//========================================================================================
   }
}
