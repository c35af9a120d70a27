using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Holds the values for computation and display of cumulative spike
    /// frequency (CSF). Time is specified in units of milliseconds.
    /// Frequency is specified in units of hertz.
    /// </summary>
    public class ComputeInterspikeNode : BaseConsumerNode
    {
        /// <summary>
        /// ISIs accumulted for all spikes detected from the multiple
        /// channels since the start of the session.
        /// </summary>
        private CumulativeSpikeFrequencyData spikeISIs;

        /// <summary>
        /// Most recently received spike data.
        /// </summary>
        private TypeSpikeData spikeData;

        /// <summary>
        /// The X value of the last spike in each channel. This is used
        /// to look forward to the next block of data. It will reset to
        /// a set of -1, when this is less than zero at the end of a block.
        /// </summary>
        private double[] lastSpikeXVals;

        /// <summary>
        /// Set to true by GUI, clears the spikeISIs data. Done through
        /// a "touch" of the consumer node. This is a lazy clear."
        /// </summary>
        private bool requestResetSumSpikes;
        
        /// <summary>
        /// holds the settings, accessible to node's tuning dialog
        /// </summary>
        public ComputeInterspikeSettings settings = new ComputeInterspikeSettings();

        /// <summary>
        /// The number of phases has changed.
        /// </summary>
        private bool settingsDirty;

        /// <summary>
        /// When steppable, this node moves last marker during each block
        /// until stopped.
        /// </summary>
        private bool moveLastMarker;

        #region For calc of cross channel average ISI
        /// <summary>
        /// total count of isis since the start of all phases
        /// </summary>
        private int isiCount;

        /// <summary>
        /// sum of all isis since the start of all phases
        /// </summary>
        private double isiSum;
        #endregion
        
        /// <summary>
        /// To lock access through this node to prevent data from getting
        /// garbled by multiple threads.
        /// </summary>
        public object ssLock = new object();


        /// <summary>
        /// Constructor
        /// </summary>
        public ComputeInterspikeNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            spikeISIs = null;
        }

        /// <summary>
        /// Receive data packets from upstream and does processing specific
        /// to the node.
        /// </summary>
        /// <param name="sender">The node firing this event.</param>
        /// <param name="dpea">The event args object.</param>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null)
                return;

            if (dpea.Data is TypeSpikeData)
                spikeData = (TypeSpikeData)dpea.Data;
            else if (dpea.Data is TypeSortedSpikeData)
                spikeData = ((TypeSortedSpikeData)dpea.Data).SpikeData;
            else
                throw PDebug.Ex(this, "Invalid data type");

            // Only pump CILSI packets from dig data
            DataBlockInfo.BlockType typeOfBlock = spikeData.BlockInfo.TypeOfBlock;
            if (typeOfBlock != DataBlockInfo.BlockType.ForwardNew)
                return;

            #region Fetch snapshotted settings
            double blockEndTime_secs;
            int blockNum, traceNum;
            PhaseMarkers phaseMarkersSnapshot;
            lock (ssLock)
            {
                double blockStartTime_secs =
                    (spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds +
                    spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds
                    + settings.BinningWindowSize_ms) / 1000;
                blockEndTime_secs = blockStartTime_secs;
            }
            blockNum = spikeData.BlockInfo.BlockNumber;
            traceNum = spikeData.BlockInfo.TraceNumber;


            lock (ssLock)
            {
                this.settings.CurrentBlockTime_secs =
                    this.spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds;
                settings.CurrentBlockNumber = blockNum;
                settings.CurrentTraceNumber = traceNum;
            }

            // local copy for crossChannelPhaseMarkersList
            lock (ssLock)
                phaseMarkersSnapshot = protocol.PhaseMarkersList;
            #endregion

            // At the start of block 0, if no steppable producer, delete all phases and start again
            if (spikeData.BlockInfo.BlockNumber == 0)
            {
                if(! protocol.HasSteppableProducer)
                    protocol.DeleteAllPhases();

                lock (ssLock)
                {
                    if(phaseMarkersSnapshot.List.Count == 0)
                        phaseMarkersSnapshot.Append(new PhaseMarkers.PhaseMarker(0.0d, blockNum, traceNum,"Baseline"));
                }
            }

            lock (ssLock)
            {
                if (moveLastMarker)
                {
                    phaseMarkersSnapshot.MoveLastMarker(blockEndTime_secs, blockNum, traceNum);
                    moveLastMarker = false;
                }
            }

            if (typeOfBlock == DataBlockInfo.BlockType.ForwardNew)
            {
                // fetch settings for this block
                ComputeInterspikeSettings settingsSnapshot;
                lock (ssLock)
                {
                    settingsSnapshot = (ComputeInterspikeSettings)settings.Clone();
                }

                UpdateISIs(spikeData, settingsSnapshot);
            }

            iNodeUi.UpdateDisplay();

            TypeCumulativeSpikeFrequencyData csf = new TypeCumulativeSpikeFrequencyData(spikeISIs,
                spikeData.BlockInfo.ActiveChannels_cpy,
                phaseMarkersSnapshot,
                spikeData.BlockInfo.SessionStartTime,
                spikeData.BlockInfo.StorageNamePrefix,
                this.settingsDirty);

            if (settingsDirty)
                this.settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(csf));
        }

        /// <summary>
        /// Update the full collection of ISI values. This method is added
        /// to clean up the code in the ReceiveDataPacket() method.
        /// </summary>
        private void UpdateISIs(TypeSpikeData spikeData, ComputeInterspikeSettings snapshotSettings)
        {
            int numChannels = spikeData.SpikesInAllChannels.Length;
            // Initialize the member variables on first pass.
            if (spikeISIs == null || requestResetSumSpikes)
            {
                spikeISIs = new CumulativeSpikeFrequencyData(numChannels, spikeData.NumClusters(), snapshotSettings.BinningWindowSize_ms);
                settingsDirty = true;
                requestResetSumSpikes = false;
                isiCount = 0;
                isiSum = 0.0d;
            }

            if (numChannels != spikeISIs.NumChannels)
                throw PDebug.Ex(this, "The number of channels has changed in the middle of a run");

            // Make sure start at invalid x val at start of new trace
            if (lastSpikeXVals == null || spikeData.BlockInfo.IsFirstBlockOfTrace)
            {
                lastSpikeXVals = new double[spikeData.BlockInfo.NumChannels];
                for (int i = 0; i < lastSpikeXVals.Length; i++)
                    lastSpikeXVals[i] = -1.0d;
            }

            // Do for all active channels
            for (int chan = 0; chan < numChannels; chan++)
            {
                // Check if counts were active
                if(spikeData.BlockInfo.ActiveChannels_ref[chan])
                    AddInterspikeIntervals(chan, spikeData);
            }
        }

        /// <summary>
        /// Based on the data passed in, this method adduates the ISIs (seperated
        /// by cluster) and adds them to the class variable, spikeISIs, a
        /// collection of all ISIs sorted by channel and cluster.
        /// </summary>
        /// <param name="channel">zero-based index into the ActiveChannels array</param>
        public void AddInterspikeIntervals(int channel, TypeSpikeData spikeData)
        {
            // the beginning of a spike (including pretrig samp) is the start
            // of an interval
            double val1 = 0.0d,
                   xPos = 0.0d;

            // number of spikes that were detected on this block
            int numSpikes = spikeData.SpikesInAllChannels[channel].Count;
            if (numSpikes == 0)
                return;

            int pre = spikeData.GetPre(channel);

            // Do look forward to previous block if in middle of trace
            if (lastSpikeXVals[channel] >= 0)
            {
                // val1 is the first spike on this block
                Spike firstSpike = (Spike)spikeData.SpikesInAllChannels[channel][0];
                val1 = firstSpike.Trace.XValues[pre] - lastSpikeXVals[channel];

                // end of interval plus block start time
                xPos = (firstSpike.Trace.XValues[pre] + settings.CurrentBlockTime_secs);

                // Add val1 to all clusters
                AddNewPoint(spikeData, channel, val1, xPos);
            }

            // Add any middle
            if (numSpikes >= 2)
            {
                for (int i = 0; i + 1 < numSpikes; i++)
                {
                    Spike spike1 = (Spike)spikeData.SpikesInAllChannels[channel][i];
                    Spike spike2 = (Spike)spikeData.SpikesInAllChannels[channel][i + 1];
                    val1 = spike2.Trace.XValues[pre] - spike1.Trace.XValues[pre];
                    // end of interval plus block start time
                    xPos = spike2.Trace.XValues[pre] + settings.CurrentBlockTime_secs;
                    AddNewPoint(spikeData, channel, val1, xPos);
                }
            }

            // Save the x val of the last spike in this trace for use on
            // next round
            Spike lastSpike = (Spike)spikeData.SpikesInAllChannels[channel][numSpikes - 1];
            lastSpikeXVals[channel] = lastSpike.Trace.XValues[pre];

            return;
        }

        /// <summary>
        /// Puts isi into every cluster and labels it with the given time stamp.
        /// </summary>
        /// <param name="channel"> is zero based index into ActiveChannels array</param>
        private void AddNewPoint(TypeSpikeData spikeData, int channel, double isi_ms, double isiTimeStamp_ms)
        {
            double[] newTimeStamp = new double[spikeData.NumClusters(channel)+1];
            double[] newISI = new double[spikeData.NumClusters(channel)+1];

            // NOTE: Index = -1 corresponds to the "all" cluster set.
            for (int mclust = -1; mclust < spikeData.NumClusters(channel); mclust++)
            {
                int cluster = mclust + 1;

                newTimeStamp[cluster] = isiTimeStamp_ms;

                if (!double.IsNaN(isi_ms))
                {
                    newISI[cluster] = isi_ms;
                }
                else
                {
                    newISI[cluster] = -1.0d;
                }
            }

            this.spikeISIs.Add(channel, newTimeStamp, newISI);
            this.isiCount++;
            this.isiSum += isi_ms;

            lock (ssLock)
            {
                if (this.isiCount == 0)
                    this.settings.CrossChannelAveISI_ms = double.NaN;
                else
                    this.settings.CrossChannelAveISI_ms = this.isiSum / isiCount;
            }
        }

        #region Request To Reset
        /// <summary>
        /// When this method is called, the node will clear the data it knows
        /// about the cumulative counts of spikes. (This is the same result
        /// that results when the session is initialized.) The GUI calls this
        /// method before touching the node.
        /// </summary>
        public void RequestReset()
        {
            this.requestResetSumSpikes = true;
        }
        #endregion

        #region ProtocolStream members
        /// <summary> Called by protocol on Start and Step from Stop. Initializes all the producers
        /// return null if success, message if failure</summary>
        public override string InitOnStartFromStop()
        {
            spikeISIs = null;
            moveLastMarker = false;

            return null;
        }

        /// <summary> Called by protocol on Record from Stop. Initializes all the producers
        /// return null if success, message if failure</summary>
        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            return null;
        }
        /// <summary> Called by protocol on Step Fwd from Stop. Initializes all the producers
        /// return null if success, message if failure</summary>
        public override string InitOnStepFwdFromStop()
        {
            return InitOnStartFromStop();
        }
        /// <summary> Called by protocol on Step Back from Stop. Initializes all the producers</summary>
        public override void InitOnStepBackFromStop()
        {
            InitOnStartFromStop();
        }
        #endregion

        #region IPersistToXml Members
        public  override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
                this.settings.ReadFromXml(tr);
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
                this.settings.SaveToStream(sw);
        }
        #endregion

        #region IDownstreamLayer members
        /// <summary>
        /// Consumer: ReceiveDataPacket
        /// Producer: UpdateDownstreamTarget
        /// Other acceptable method: UpdateBlockNumber
        /// </summary>
        public override void UpdateDownstreamTarget(bool dirty)
        {
            if (dirty)
                SendDirtyPacket();
            else
                SendPacket();
        }

        // Extra methods that the consumer can implement to control an extra packet
        // -------------------------------------------------
        // [Producer 1] Sends a packet on demand to downstream nodes.
        public void SendPacket()
        {
            if (spikeISIs == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null)
                return;

            TypeCumulativeSpikeFrequencyData csf = new TypeCumulativeSpikeFrequencyData(spikeISIs,
                spikeData.BlockInfo.ActiveChannels_cpy,
                protocol.PhaseMarkersList,
                spikeData.BlockInfo.SessionStartTime,
                spikeData.BlockInfo.StorageNamePrefix,
                this.settingsDirty);

            if (settingsDirty)
                this.settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(csf));
        }

        // [Producer 2] Sends a dirty packet on demand to downstream nodes.
        public void SendDirtyPacket()
        {
            if (spikeISIs == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null)
                return;

            // stop sending last marker is this is a dirty packet
            moveLastMarker = false;

            TypeCumulativeSpikeFrequencyData csf = new TypeCumulativeSpikeFrequencyData(spikeISIs,
                spikeData.BlockInfo.ActiveChannels_cpy,
                protocol.PhaseMarkersList,
                spikeData.BlockInfo.SessionStartTime,
                spikeData.BlockInfo.StorageNamePrefix,
                true);

            if (settingsDirty)
                this.settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(csf));
        }
        #endregion
    }

}
