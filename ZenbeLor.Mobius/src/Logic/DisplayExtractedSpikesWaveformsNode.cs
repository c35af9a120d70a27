/*
 * Displays spike waveforms for a node. Each incoming packet is processed against a cloned copy of
 * the settings. Spike blocks are kept in a FIFO whose length follows the configured trace
 * duration, and the UI is asked to redraw after every accepted packet. Two locks split the shared
 * state: dataLock guards the latest spike, cluster and frequency data and both FIFOs, which the UI
 * reads through the accessors, and ssLock guards the settings. When both are held, dataLock is
 * taken first. The start, record and step-forward hooks from stop all empty the stored data, so a
 * new run begins with no earlier blocks.
 */
using System.IO;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplayExtractedSpikesWaveformsNode : BaseConsumerNode
    {
        /// <summary>
        /// Latest spike block received. UpdateSpikeBlockFIFO reads this field, so it must be
        /// assigned before that call.
        /// </summary>
        TypeSpikeData spikeData;
        /// <summary>
        /// Cluster means from the most recent sorted packet. Stays null until such a packet
        /// arrives, and again after a reset from stop.
        /// </summary>
        TypeClusterMeans clusterMeans;
        /// <summary>
        /// Latest cumulative frequency data; MovePhaseMarker uses its frame times to turn a time
        /// into a trace number.
        /// </summary>
        TypeCumulativeSpikeFrequencyData frequencyData;

        /// <summary>
        /// Guards the three data fields above and both FIFOs. In the sorted-spike path ssLock is
        /// taken while this lock is held, so keep that order wherever both are needed.
        /// </summary>
        public object dataLock = new object();
        
        // Storage for data and converted data, number of samples and raw data related to all 64 channels.
        private Med64DataFifo med64DataFifo = new Med64DataFifo();
        /// <summary>
        /// Spike blocks drawn as waveforms. Its length in blocks is recomputed from the trace
        /// duration on every spike packet.
        /// </summary>
        private SpikeDataFifo spikeDataFifo = new SpikeDataFifo();
        
        /// <summary>
        /// Live settings edited through the node. Read them only under ssLock, or work on a clone.
        /// </summary>
        public DisplayExtractedSpikesWaveformsSettings settings = new DisplayExtractedSpikesWaveformsSettings();
        public object ssLock = new object();

        /// <summary>
        /// Takes the protocol's phase marker list into the settings when the node is created.
        /// </summary>
        public DisplayExtractedSpikesWaveformsNode(Node node, Protocol protocol) :
            base(node, protocol)
        {
            lock (ssLock)
            {
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
            }
        }

        /// <summary>
        /// Builds the node the same way as the two-argument constructor.
        /// </summary>
        public DisplayExtractedSpikesWaveformsNode(Node node, Protocol protocol, bool[] channelRange) :
            base(node, protocol)
        {
            lock (ssLock)
            {
                settings.PhaseMarkersList = protocol.PhaseMarkersList;
            }
        }

        /// <summary>
        /// Null packets are dropped. The settings are cloned under ssLock so one packet is
        /// processed with one consistent set even if the UI edits them meanwhile, and ssLock is not
        /// held during processing.
        /// </summary>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null)
            {
                return;
            }

            DisplayExtractedSpikesWaveformsSettings snapshotSettings;
            lock (ssLock)
            {
                snapshotSettings = (DisplayExtractedSpikesWaveformsSettings)settings.Clone();
            }

            ProcessPacket(dpea, snapshotSettings);
        }

        /// <summary>
        /// For Backward Data Blocks, inserts blocks of stimulus data at the front of cummulative graphWave.
        /// For Forward Data Blocks (normal data flow), updates graphWave for newly recorded data -- old data is
        /// pushed off and deleted.
        /// </summary>
        private void ProcessPacket(DataPacketEventArgs dpea, DisplayExtractedSpikesWaveformsSettings snapshotSettings)
        {
            // A plain spike block replaces spikeData and enters the FIFO. The block's active
            // channels and sampling rate are then copied into the live settings.
            if (dpea.Data is TypeSpikeData)
            {
                spikeData = (TypeSpikeData)dpea.Data;
                UpdateSpikeBlockFIFO(snapshotSettings);

                lock(ssLock)
                {
                    settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
                    settings.SamplingFreq_Hz = spikeData.BlockInfo.SamplingFreq_Hz;
                }
            }
            else if (dpea.Data is TypeSortedSpikeData)
            {
                // Sorted packets carry spike data and cluster means together, and both are
                // replaced under dataLock so no accessor reads either one midway through the
                // update.
                lock (dataLock)
                {
                    TypeSortedSpikeData sortedData = (TypeSortedSpikeData)dpea.Data;
                    spikeData = sortedData.SpikeData;
                    clusterMeans = sortedData.ClusterMeans;
                    UpdateSpikeBlockFIFO(snapshotSettings);

                    lock (ssLock)
                    {
                        settings.ActiveChannels_cpy = spikeData.BlockInfo.ActiveChannels_cpy;
                        settings.SamplingFreq_Hz = spikeData.BlockInfo.SamplingFreq_Hz;
                    }
                }
            }
            else if (dpea.Data is TypeCumulativeSpikeFrequencyData)
            {
                lock (dataLock)
                {
                    frequencyData = (TypeCumulativeSpikeFrequencyData)dpea.Data;
                }
            }
            else
            {
                // Any other payload type throws before the display refresh below.
                throw PDebug.Ex(this, "Data type mismatch");
            }

            // Update plots on screen...
            iNodeUi.UpdateDisplay();
        }

        /// <summary>
        /// The FIFO length is TraceDuration_ms divided by 500 using integer division: 2000 gives 4
        /// blocks, 1200 gives 2, and -1 gives 1. A size change or new clusters empties the FIFO
        /// first, so old waveforms are not kept beside the new layout.
        /// </summary>
        private void UpdateSpikeBlockFIFO(DisplayExtractedSpikesWaveformsSettings snapshotSettings)
        {
            lock (dataLock)
            {
                int newSize;
                if (snapshotSettings.TraceDuration_ms == -1)
                {
                    newSize = 1;
                }
                else
                {
                    newSize = snapshotSettings.TraceDuration_ms / 500;
                }

                if (spikeDataFifo.Size != newSize || spikeData.HasNewClusters)
                {
                    spikeDataFifo.Clear();
                    spikeDataFifo.Size = newSize;
                }

                // avoids adding the same data twice in a
                // situation where the frequency is about
                // the same as data flow...
                if (spikeDataFifo.BlockIsInFifo(spikeData))
                {
                    return;
                }

                // Backward blocks go to the front and Forward or ForwardOld blocks go to the back.
                // Any other type throws, and dataLock is released as the exception leaves the lock
                // block.
                if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    spikeDataFifo.AddToStart(spikeData);
                }
                else if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward ||
                         spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
                {
                    spikeDataFifo.AddToEnd(spikeData);
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid block type");
                }
            }
        }

        /************************/
        /******* Accessors  *****/
        /************************/

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        /// <summary>
        /// The lock covers only reading the field; callers that walk the returned FIFO do so
        /// outside dataLock.
        /// </summary>
        public Med64DataFifo Med64DataFifo
        {
            get
            {
                Med64DataFifo returnValue;
                lock (dataLock)
                {
                    returnValue = med64DataFifo;
                }
                return returnValue;
            }
        }

        public SpikeDataFifo SpikeDataFifo
        {
            get
            {
                SpikeDataFifo returnValue;
                lock (dataLock)
                {
                    returnValue = spikeDataFifo;
                }
                return returnValue;
            }
        }

        public TypeClusterMeans ClusterMeans
        {
            get
            {
                TypeClusterMeans returnValue;
                lock (dataLock)
                {
                    returnValue = clusterMeans;
                }
                return returnValue;
            }
        }

        public TypeCumulativeSpikeFrequencyData FrequencyData
        {
            get
            {
                TypeCumulativeSpikeFrequencyData returnValue;
                lock (dataLock)
                {
                    returnValue = frequencyData;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Clears all stored data and both FIFOs so a fresh run draws nothing from the previous
        /// one. Returning null means no initialization error.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            lock (dataLock)
            {
                spikeData = null;
                clusterMeans = null;
                frequencyData = null;

                med64DataFifo.Clear();
                spikeDataFifo.Clear();
            }
            return null;
        }

        /// <summary>
        /// Recording from stop needs the same reset as starting.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            return null;
        }

        public override string InitOnStepFwdFromStop()
        {
            InitOnStartFromStop();
            return null;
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

        /// <summary>
        /// Only raises the settings' NewMarker flag.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                settings.NewMarker = true;
            }
        }

        public override void UpdateDisplay()
        {
            iNodeUi.UpdateDisplay();
        }

        /// <summary>
        /// Moves the phase marker at indexOfMark in time, working under ssLock. frequencyData must
        /// already be set, because its frame times are read here.
        /// </summary>
        public void MovePhaseMarker(double prevTime_secs, double newTime_secs, int channel, int indexOfMark)
        {
            lock (ssLock)
            {
                int frame;
                // Frame times come from the channel's first row of SpikeFreqsTime in milliseconds
                // and are divided by 1000 so they can be compared with seconds.
                for (frame = 0; frame < this.frequencyData.Data.MaxNumPoints(); frame++)
                {
                    PhaseMarkers.PhaseMarker tempMark;

                    double frame_t_secs = frequencyData.Data.SpikeFreqsTime[channel][0][frame] / 1000.0;
                    if (frame_t_secs >= newTime_secs)
                    {
                        // Clones the marker, removes the original from the protocol list and
                        // reinserts the clone one frame before the first frame at or after
                        // newTime_secs, or at frame 0. Example: frame times 0, 500 and 1000 ms
                        // with newTime_secs 0.7 stop at frame 2, so the clone gets TraceNumber 1
                        // and TimeStamp_secs 0.5.
                        tempMark = (PhaseMarkers.PhaseMarker)settings.PhaseMarkersList.List[indexOfMark].Clone();
                        this.protocol.PhaseMarkersList.List.Remove(settings.PhaseMarkersList.List[indexOfMark]);
                        tempMark.TraceNumber = frame == 0 ? frame : frame - 1;
                        tempMark.TimeStamp_secs = frame == 0 ? frame_t_secs : frequencyData.Data.SpikeFreqsTime[channel][0][frame - 1] / 1000.0;
                        protocol.PhaseMarkersList.Insert(tempMark);
                        break;
                    }
                }

                // Displays and downstream targets are refreshed even when no frame reached
                // newTime_secs and the marker was left in place.
                protocol.UpdateDisplays();
                protocol.UpdateDownstreamTargets(true);
            }
        }
    }
}
