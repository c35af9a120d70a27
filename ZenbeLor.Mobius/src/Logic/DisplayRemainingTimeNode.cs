/*
 * Takes Med64 data packets, stores each packet's trace number and remaining trace time in the
 * shared settings under ssLock, then asks the UI to redraw. Any failure is shown as a warning and
 * passed on to the sender, and no settings are written to or read from the protocol.
 */
using System;
using System.IO;
using System.Xml;
using NationalInstruments.DAQmx;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;
using AmadeusAmplifier;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplayRemainingTimeNode : BaseConsumerNode
    {
        public DisplayRemainingTimeSettings settings = new DisplayRemainingTimeSettings();
        public object ssLock = new object();

        public DisplayRemainingTimeNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if(dpea == null) { return; }
            try
            {
                // Other payload types land in the catch below.
                if(!(dpea.Data is TypeMed64Data)) { throw PDebug.Ex(this, "Data type mismatch"); }
                TypeMed64Data med64_data = dpea.Data as TypeMed64Data;
                lock(ssLock)
                {
                    settings.TraceNumber = med64_data.BlockInfo.TraceNumber;
                    // A trace lasting 1000 ms whose first sample is at 250 shows 750 ms left.
                    settings.RemainingTime_ms = med64_data.BlockInfo.TraceDuration_ms - med64_data.XValues[0];
                }
                // Runs after the lock is released.
                iNodeUi.UpdateDisplay();
            }
            catch(Exception ex)
            {
                iNodeUi.WarningMessageBox(ex.Message + ":\n" + ex.StackTrace);
                throw ex;
            }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
        }

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
        }

    }

}
