using System;
using System.IO;
using System.Xml;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.DisplayFieldPotentialMapping
{
    /// <summary>
    /// Display the incoming live grid 
    /// </summary>
    public class DisplayFPMNode : BaseConsumerNode
    {
        /// <summary>
        /// Initial buffer size in blocks.
        /// </summary>
        private const int fifoLimit_blocks = 1;

        public object incomingDataLock = new object();
        public object ssLock = new object();
        public DisplayFPMSettings settings = new DisplayFPMSettings();
        private TypeMed64Data med64DataIncoming;

        private DataBlockFifo fifo;

        public DisplayFPMNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // Set incoming buffer size
            fifo = new DataBlockFifo(fifoLimit_blocks);
        }

        /// <summary>
        /// Access panel settings. For use by direct observer threads.
        /// </summary>
        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        /// <summary>
        /// The incoming fifo.
        /// </summary>
        public DataBlockFifo Fifo
        {
            get
            {
                lock (this.incomingDataLock)
                {
                    return this.fifo;
                }
            }
        }

        /// <summary>
        /// Incoming waveform
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dpea"></param>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null)
                return;

            if (!(dpea.Data is TypeMed64Data))
                throw PDebug.Ex("Grid display", "Data type mismatch");

            // Make a local copy that is protected within this thread. Because this callback is
            // in the context of the consumer thread the fifo object will be a private copy and
            // does not need to be protected from modifications from the producer thread.
            lock (this.incomingDataLock)
            {
                med64DataIncoming = (TypeMed64Data)dpea.Data;
            }

            double xMax;
            lock (this.ssLock)
            {
                this.settings.SamplingFreq_Hz = med64DataIncoming.BlockInfo.SamplingFreq_Hz;
                this.settings.BlockDuration_ms = med64DataIncoming.BlockInfo.BlockDuration_ms;
                this.settings.ActiveChannels_ref = med64DataIncoming.BlockInfo.ActiveChannels_cpy;

                xMax = this.settings.XMaxRange_ms;
            }

            if (med64DataIncoming.BlockInfo.IsFirstBlockOfTrace)
            {
                //Flush the FIFO because we are starting a new averaging cycle
                lock (this.incomingDataLock) { fifo.Clear(); }
            }

            // Reset the buffer limit
            double xMaximum_ms = Math.Floor(xMax / med64DataIncoming.BlockInfo.BlockDuration_ms);
            fifo.BufferLimit = (xMaximum_ms == 0.0) ? 1 : (uint)xMaximum_ms;

            // Add data to FIFO
            lock (this.incomingDataLock)
            {
                fifo.InsertAtEnd(med64DataIncoming);
            }

            if (iNodeUi == null)
                PDebug.Ex(this, "iNodeGui is null");

            UpdateAutoScaleSettings();

            // Update node gui
            if (iNodeUi != null)
            {
                iNodeUi.UpdateDisplay();
            }
        }

        public void UpdateAutoScaleSettings()
        {
            if (this.med64DataIncoming != null && this.fifo != null)
            {
                if (this.settings.AutoScale || this.settings.AutoScaleOnce)
                {
                    lock (this.ssLock)
                    {
                        this.settings.XMaxRange_ms = Math.Ceiling(this.med64DataIncoming.BlockInfo.BlockDuration_ms * this.fifo.BufferLength);
                        this.settings.YMaxRange_uV = this.ComputeMaxY(this.fifo);
                        this.settings.AutoScaleOnce = false;
                    }

                    // Refresh the settings indicators on the panel
                    if (this.iNodeUi != null)
                    {
                        this.iNodeUi.SetSettings();
                    }
                }
            }
        }

        private double ComputeMaxY(DataBlockFifo fifo)
        {
            double temp=0.0;

            if (fifo == null)
            {
                return double.NaN;
            }

            temp = 1.05 * fifo.MaxYValue_uV;//For leaving room in the display
            return Math.Round(temp);
        }
        /// <summary>
        /// Refreshes settings from the protocol.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (this.ssLock)
            {
                this.settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Stores settings in the protocol.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (this.ssLock)
            {
                this.settings.SaveToStream(sw);
            }
        }
    }
}
