/*
 * Keeps the latest cumulative spike frequency packet and asks the node's UI to redraw when one
 * arrives. Two locks split the shared state: dataLock guards the stored data and the
 * freqDataPresent flag, and ssLock guards the settings that the UI and the packet path both touch.
 * Each packet has its settings cloned under ssLock, then is stored, flagged, shown and unflagged
 * in that order. A start or record from stop clears the stored data, and moving a phase marker
 * writes into the protocol's marker list before refreshing displays and downstream targets.
 */
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Design;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplaySpikeTrainMeasuresNode : BaseConsumerNode
    {
        /// <summary>
        /// True only between storing a frequency packet and the display refresh that follows it in
        /// ProcessPacket.
        /// </summary>
        private bool freqDataPresent = false;

        public object dataLock = new object();
        public object ssLock   = new object();

        private TypeClusterMeans clusterMeans = null;
        private TypeCumulativeSpikeFrequencyData frequencyData = null;

        public DisplaySpikeTrainMeasuresSettings settings = new DisplaySpikeTrainMeasuresSettings();

        public DisplaySpikeTrainMeasuresNode(Node node, Protocol protocol) : 
            base(node, protocol)
        {
            // Links the settings to the protocol's phase marker list under ssLock, the lock every
            // settings access here takes.
            lock (ssLock)
            {
                settings.PhaseMarkersList  = protocol.PhaseMarkersList;
            }
        }

        public ProtocolSettings ProtocolSettings
        {
            get
            {
                return protocol.settings; // Note that protocol is still an ancestor member of BaseConsumerNode
            }
        }

        public TypeClusterMeans ClusterMeans
        {
            get
            {
                lock (dataLock)
                {
                    return clusterMeans;
                }
            }
        }

        public TypeCumulativeSpikeFrequencyData FrequencyData
        {
            get
            {
                lock (dataLock)
                {
                    return frequencyData;
                }
            }
        }

        #region / -------------------- Init methods -------------------- /

        public override string InitOnStartFromStop()
        {
            // Data and flag are cleared together so a redraw right after start sees no leftover
            // packet.
            lock (dataLock)
            {
                clusterMeans = null;
                frequencyData = null;
                freqDataPresent = false;
            }

            // Called after dataLock is released, so the redraw never runs while holding it.
            iNodeUi.UpdateDisplay();

            return null;
        }

        public override string InitOnRecordFromStop()
        {
            // Recording from stop needs the same reset as a plain start.
            InitOnStartFromStop();
            return null;
        }

        #endregion / -------------------- Init methods -------------------- /

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // A null packet is ignored instead of reaching the type-mismatch throw.
            if (dpea == null)
            {
                return;
            }

            // Make a copy of settings to allow users to toggle settings while processing:
            DisplaySpikeTrainMeasuresSettings snapshotSettings;
            lock (ssLock)
            {
                snapshotSettings = (DisplaySpikeTrainMeasuresSettings)settings.Clone();
            }

            ProcessPacket(dpea, snapshotSettings);
        }

        private void ProcessPacket(DataPacketEventArgs dpea, DisplaySpikeTrainMeasuresSettings snapshotSettings)
        {
            // Any other payload type throws, so only cumulative spike frequency data is accepted.
            if (dpea.Data is TypeCumulativeSpikeFrequencyData)
            {
                lock (dataLock)
                {
                    this.frequencyData = (TypeCumulativeSpikeFrequencyData)dpea.Data;
                    freqDataPresent = true;
                }

                lock (ssLock)
                {
                    // Array Clone gives the settings their own copy of the channel mask rather
                    // than the packet's array.
                    this.settings.ActiveChannels_cpy = (bool[])this.frequencyData.ActiveChannels.Clone();
                }
            }
            else
            {
                throw PDebug.Ex(this, "Data type mismatch");
            }

            // Checked again under dataLock: if InitOnStartFromStop cleared the flag in between,
            // the redraw is skipped.
            lock (dataLock)
            {
                if (!freqDataPresent)
                {
                    return;
                }
            }

            iNodeUi.UpdateDisplay();

            // Cleanup
            lock (dataLock)
            {
                freqDataPresent = false;
            }
        }

        #region / -------------------- Settings methods -------------------- / 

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

        #endregion / -------------------- Settings methods -------------------- / 

        public override void UpdateDisplay()
        {
            iNodeUi.UpdateDisplay();
        }

        /// <summary>
        /// Gets called whenever a protocol phase gets
        /// marked.
        /// </summary>
        /// <param name="phaseName">Name of the phase that was started.</param>
        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                // Only raises a flag in the settings; the phase name is not kept.
                settings.NewMarker = true;
            }
        }

        public void MovePhaseMarker(double prevTime_secs, double newTime_secs,
                                    int channel, int indexOfMark)
        {
            // indexOfMark must be a valid index into the protocol's marker list, or this throws.
            protocol.PhaseMarkersList.List[indexOfMark].TimeStamp_secs = newTime_secs;

            protocol.UpdateDisplays();
            protocol.UpdateDownstreamTargets(true);
        }
    }
}
