/*
 * Takes each incoming TypeMed64Data block, copies its sampling rate, block duration and active
 * channels into the shared display settings, and appends it to a FIFO sized so that its blocks
 * span the configured X window. A block flagged as the first of a trace empties the FIFO first.
 * After each insert, auto-scaling may reset the X and Y ranges from the buffered blocks before the
 * UI is asked to redraw. ssLock guards the settings, which are also read from XML and saved to a
 * stream under that lock.
 */
using System;
using System.Windows.Forms;

using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic;
using System.Xml;
using System.IO;
// The 2 by 8 grid keeps the same display settings as the 4 by 4 grid.
using GridDisplay2x8Settings = ZenbeLor.Mobius.GridDisplay4x4.GridDisplay4x4Settings;

namespace ZenbeLor.Mobius.GridDisplay2x8
{
    public class GridDisplay2x8Node : BaseConsumerNode
    {
        private TypeMed64Data med64DataIncoming; // Most recently received data.
        /// <summary>
        /// Starting capacity only; each received block replaces the FIFO limit.
        /// </summary>
        private const int fifoLimit_blocks = 1;
        public object incomingDataLock = new object(); // Guards med64DataIncoming.
        private DataBlockFifo fifo;

        public object ssLock = new object();
        public GridDisplay2x8Settings settings = new GridDisplay2x8Settings();


        public GridDisplay2x8Node(Node node, Protocol protocol)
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
                lock (incomingDataLock) { return fifo; }
            }
        }


        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null) { return; }
            if (!(dpea.Data is TypeMed64Data)) { throw PDebug.Ex("Grid display", "Data type mismatch"); }

            double windowSizeMS;

            lock (incomingDataLock)
            {
                med64DataIncoming = (TypeMed64Data)dpea.Data;
            }

            lock (ssLock)
            {
                settings.SamplingFreq_Hz = med64DataIncoming.BlockInfo.SamplingFreq_Hz;
                settings.BlockDuration_ms = med64DataIncoming.BlockInfo.BlockDuration_ms;
                settings.ActiveChannels_ref = med64DataIncoming.BlockInfo.ActiveChannels_cpy;
                windowSizeMS = settings.XMaxRange_ms;
            }

            if (med64DataIncoming.BlockInfo.IsFirstBlockOfTrace)
            {
                lock (incomingDataLock) { fifo.Clear(); }
            }

            // Example: a 1000 ms window with 300 ms blocks gives floor(3.33) = 3 blocks, while a
            // window shorter than one block gives 0, which the next line raises to 1.
            double temp = Math.Floor(windowSizeMS / med64DataIncoming.BlockInfo.BlockDuration_ms);

            fifo.BufferLimit = (temp == 0d ? 1u : (uint) temp);

            lock (incomingDataLock)
            {
                fifo.InsertAtEnd(med64DataIncoming);
            }

            if (iNodeUi == null)
            {
                PDebug.Ex(this, "iNodeGui is null");
            }

            UpdateAutoScaleSettings();

            if (iNodeUi != null) { iNodeUi.UpdateDisplay(); }
        }


        public void UpdateAutoScaleSettings()
        {
            if (med64DataIncoming != null && fifo != null) // Exit if user has not recorded any data. Avoid issues with null value of min & max.
            {
                if (settings.AutoScale || settings.AutoScaleOnce)
                {
                    lock (ssLock)
                    {
                        // Example: 3 buffered blocks of 100.5 ms give Ceiling(301.5) = 302 ms, and
                        // in auto-scale mode this range sets the next FIFO limit.
                        settings.XMaxRange_ms = Math.Ceiling(med64DataIncoming.BlockInfo.BlockDuration_ms * fifo.BufferLength);
                        settings.YMaxRange_uV = this.ComputeMaxY(fifo);

                        // Clearing the flag makes a one-shot rescale act on one block only, while
                        // AutoScale keeps rescaling on every block.
                        settings.AutoScaleOnce = false;
                    }

                    if (iNodeUi != null) { iNodeUi.SetSettings(); }
                }
            }
        }


        private double ComputeMaxY(DataBlockFifo fifo)
        {
            double buffer = 0;

            if (fifo == null) { return double.NaN; }
            // Adds 5% headroom before rounding, so a 200 uV peak gives 210.
            buffer = 1.05 * fifo.MaxYValue_uV;
            return Math.Round(buffer);
        }


        public override void ReadSettingsFromXml( XmlTextReader tr )
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }


        public override void SaveSettingsToStream( StreamWriter sw )
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

    } // END NODE

} // END NAMESPACE
