/*
 * Keeps a rolling window of the latest 64-channel data blocks for a grid display and derives the
 * display's axis ranges from it. ReceiveDataPacket stores each block and copies the block's
 * sampling rate, block duration and channel flags into settings. It then sizes the FIFO from the
 * displayed time span, appends the block, runs autoscale and asks the UI to redraw.
 * incomingDataLock guards the incoming block and the FIFO, and ssLock guards the settings shared
 * with the UI and settings I/O.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using NationalInstruments.UI;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.GridDisplay4x4
{
    public class GridDisplay4x4Node : BaseConsumerNode
    {
        // This class attempts to be lightweight. It handles streaming, holds onto settings, and interacts w/ the Control.

        public GridDisplay4x4Settings settings = new GridDisplay4x4Settings();
        /// <summary>
        /// Initial capacity only; ReceiveDataPacket resets the limit for every block it receives.
        /// </summary>
        private const int fifoLimit_blocks = 1;
        private TypeMed64Data med64DataIncoming = null;
        private DataBlockFifo fifo = null;
        public Object incomingDataLock = new object();
        public Object ssLock = new object();

        public GridDisplay4x4Node(Node node, Protocol protocol)
            : base(node, protocol)
        {
            fifo = new DataBlockFifo(fifoLimit_blocks);
        }

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        public DataBlockFifo Fifo
        {
            get
            {
                lock (incomingDataLock)
                {
                    return fifo;
                }
            }
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null)
                return;
            
            // Any payload other than TypeMed64Data is an error, while a null argument is simply
            // ignored.
            if (!(dpea.Data is TypeMed64Data))
                throw PDebug.Ex("Grid display", "Data type mismatch");

            lock (incomingDataLock)
            {
                med64DataIncoming = dpea.Data as TypeMed64Data;
            }

            double traceDuration_ms;
            lock (ssLock)
            {
                settings.SamplingFreq_Hz = med64DataIncoming.BlockInfo.SamplingFreq_Hz;
                settings.BlockDuration_ms = med64DataIncoming.BlockInfo.BlockDuration_ms;
                settings.ActiveChannels_ref = med64DataIncoming.BlockInfo.ActiveChannels_cpy;

                // Without the trace duration there might not be a good way to figure out the FIFO limit
                traceDuration_ms = settings.XMaxRange_ms;
            }

            // A new trace starts an empty window, so blocks of the previous trace are not shown
            // with it.
            if (med64DataIncoming.BlockInfo.IsFirstBlockOfTrace) lock (incomingDataLock) fifo.Clear();
            // Holds as many whole blocks as fit in the X range; 1000 ms with 500 ms blocks gives
            // 2, and a range shorter than one block gives 0, which becomes 1.
            var fifoLimit_blocks = Math.Floor(traceDuration_ms/med64DataIncoming.BlockInfo.BlockDuration_ms);
            fifo.BufferLimit = fifoLimit_blocks == 0 ? 1 : (uint) fifoLimit_blocks;
            
            lock (incomingDataLock)
            {
                fifo.InsertAtEnd(med64DataIncoming);
            }
            if (iNodeUi == null) PDebug.Ex(this, "iNodeGui is null");

            UpdateAutoScaleSettings();

            if (iNodeUi != null) iNodeUi.UpdateDisplay(); // the display controller will go set its own data for re-drawing if needed
            
            return;
        }

        public void UpdateAutoScaleSettings()
        {
            if (med64DataIncoming == null) return;
            if (fifo == null) return;
            // Runs when continuous autoscale is on or a one-time autoscale was requested; the
            // one-time flag is cleared below.
            if (settings.AutoScale == false && settings.AutoScaleOnce == false) return;

            lock (ssLock)
            {
                // The X range covers the blocks held, so 3 blocks of 500 ms give 1500 ms, which
                // then sets the FIFO limit for the next block.
                settings.XMaxRange_ms = Math.Ceiling(med64DataIncoming.BlockInfo.BlockDuration_ms * fifo.BufferLength);
                settings.YMaxRange_uV = ComputeMaxY(fifo);
                settings.AutoScaleOnce = false;
            }
            if (iNodeUi != null) iNodeUi.SetSettings(); // Controller will update the UI appropriately
        }

        private double ComputeMaxY(DataBlockFifo fifo)
        {
            double yMultiplier = 1.05;
            double yMaxRange=0.0;

            if (fifo == null) return double.NaN;

            // Adds 5 percent headroom and rounds; a peak of 200 uV gives 210.
            yMaxRange = yMultiplier*fifo.MaxYValue_uV;
            return Math.Round(yMaxRange);
        }

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }
    }
}
