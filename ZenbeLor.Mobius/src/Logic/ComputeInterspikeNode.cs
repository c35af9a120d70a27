/*
 * Turns incoming spike packets into interspike intervals per channel and appends them to a
 * cumulative store. It also keeps phase markers in step with the block position and forwards the
 * store downstream. ReceiveDataPacket does the per-packet work: it records the block position,
 * handles markers, snapshots settings and calls UpdateSpikeCount. UpdateSpikeCount walks each
 * active channel through AddInterspikeIntervals, which passes each interval to AddNewPoint. The
 * lastSpikeXVals array lets an interval span block boundaries. The store is rebuilt after a reset
 * request or an InitOn* call. settingsDirty marks the first packet sent after a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class ComputeInterspikeNode : Logic.BaseConsumerNode
    {
        #region =====---------------------------------------------------------------=====
        #region ===== Member data

        /// <summary>
        /// The most recent spike frequency data.
        /// </summary>
        private CumulativeSpikeFrequencyData spikeFrequencies;

        /// <summary>
        /// Most recent spike data.
        /// </summary>
        private TypeSpikeData spikeData;

        /// <summary>
        /// Array of X values of each channel's last spike
        /// </summary>
        private double[] lastSpikeXVals;

        /// <summary>
        /// Event flags.
        /// </summary>
        private bool requestResetSumSpikes;
        /// <summary>
        /// Set when the accumulator is rebuilt. It travels in the next outgoing packet and is then
        /// cleared.
        /// </summary>
        private bool settingsDirty;

        /// <summary>
        /// Used by InitOnRecordFromStop to indicate when it is
        /// safe to add a new phase marker.
        /// </summary>
        private bool moveLastMarker;

        /// <summary>
        /// Running count and sum of the intervals added in the current packet, used to average
        /// across channels.
        /// </summary>
        private int isiCount;
        private double isiSum;
        #endregion
        #region ===== Member objects

        /// <summary>
        /// Guards settings and the phase-marker list, which the GUI thread also reads and writes.
        /// </summary>
        public object ssLock = new object();

        /// <summary>
        /// All our settings.
        /// </summary>
        public Logic.ComputeInterspikeSettings settings = new Logic.ComputeInterspikeSettings();

        #endregion ===== Member objects
        #endregion =====---------------------------------------------------------------=====
        #region ================--- CONSTRUCTORS ---========================================

        // create a reference to mediate between nodeService and Gui object
        // invoked on construction of NodeLogica
        public ComputeInterspikeNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // A null store makes the first packet build a new one.
            spikeFrequencies = null;
        }
        #endregion =============----------------------------------=========================
        #region ================--- HANDLING SCANS & PACKETS ---============================

        /// <summary>
        /// This method is called from this node's Node object whenever a new data packet is
        /// produced by an upstream node.
        /// </summary>
        /// <param name="dpea">Data packet event args.</param>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // Sorted spike data is unwrapped so that both input types are handled the same way.
            if (dpea.Data is TypeSpikeData)
            {
                spikeData = (TypeSpikeData)dpea.Data;
            }
            else if (dpea.Data is TypeSortedSpikeData)
            {
                spikeData = (dpea.Data as TypeSortedSpikeData).SpikeData;
            }
            else
            {
                throw PDebug.Ex(this, "Invalid data type");
            }


            // Only normal blocks produce intervals or packets.
            if (spikeData.BlockInfo.TypeOfBlock != ELBlockInfo.BlockType.Normal)
                return;

            double binningTime_s;
            int block, trace;
            PhaseMarkers phaseList;
            ComputeInterspikeSettings snapshotSettings;
            TypeCumulativeSpikeFrequencyData spikeData2tx;

            // This is the end of the binning window, in seconds. For example, a trace start of
            // 2000 ms, a block start of 500 ms and a 1000 ms window give 3.5 s, and the last
            // marker is moved to that time.
            lock (ssLock)
                binningTime_s = (spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds + spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds
                    + settings.BinningWindowSize_ms) / 1000.0;

            block = spikeData.BlockInfo.BlockNumber;
            trace = spikeData.BlockInfo.TraceNumber;

            lock (ssLock)
            {
                // AddInterspikeIntervals adds this value to spike X values to form time stamps.
                settings.CurrentBlockTime_secs = spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds;
                settings.CurrentBlockNumber = block;
                settings.CurrentTraceNumber = trace;
            }

            // Start a fresh program run if this is the first block of data
            lock (ssLock)
                phaseList = protocol.PhaseMarkersList;

            #region * Deal with phase markers
            // Block 0 starts a run. Old phases are cleared unless the producer can be stepped, and
            // a "Baseline" marker at time 0 is added if the list is empty.
            if (spikeData.BlockInfo.BlockNumber == 0)
            {
                // Delete all past phases
                if (!protocol.HasSteppableProducer) protocol.DeleteAllPhases();

                lock (ssLock)
                    if (phaseList.List.Count == 0)
                        phaseList.Append(new PhaseMarkers.PhaseMarker(0.0, block, trace, "Baseline"));
            }
            lock (ssLock)
            {
                // A pending move is applied once, then the flag is cleared.
                if (moveLastMarker)
                {
                    phaseList.MoveLastMarker(binningTime_s, block, trace);
                    moveLastMarker = false;
                }
            }
            #endregion

            if (spikeData.BlockInfo.TypeOfBlock == ELBlockInfo.BlockType.Normal)
            {
                // The clone lets the spike work run without holding ssLock.
                lock (ssLock)
                    snapshotSettings = (Logic.ComputeInterspikeSettings)settings.Clone();

                UpdateSpikeCount(spikeData, snapshotSettings);
            }

            // Update our gui
            iNodeUi.UpdateDisplay();

            // Generate the data packet
            spikeData2tx = new TypeCumulativeSpikeFrequencyData(spikeFrequencies, spikeData.BlockInfo.ActiveChannels_cpy,
                phaseList, spikeData.BlockInfo.SessionStartTime, spikeData.BlockInfo.StorageNamePrefix, settingsDirty);
            // The dirty flag goes out in one packet only.
            if (settingsDirty)
                settingsDirty = false;

            // Send off the packet.
            FirePacketReady(new DataPacketEventArgs(spikeData2tx));
        }

        #endregion =============------------------------------------=========================
        #region ================--- HANDLING SPIKE DATA ---================================

        private void UpdateSpikeCount(TypeSpikeData spikeData, ComputeInterspikeSettings snapshotSettings)
        {
            int numCh;

            numCh = spikeData.SpikesInAllChannels.Length;

            #region * Set up our FIFOs if first time or move phase command was issued.
            // The store is sized by the channel count, the cluster count and the binning window,
            // so changing any of these needs a rebuild.
            if (spikeFrequencies == null || requestResetSumSpikes)
            {
                spikeFrequencies = new CumulativeSpikeFrequencyData(numCh, spikeData.NumClusters(),
                    snapshotSettings.BinningWindowSize_ms);
                settingsDirty = true;
                requestResetSumSpikes = false;
            }
            #endregion

            #region * Check for things fucking up on us
            // The store's channel count is fixed when it is built, so a change in channel count
            // mid-run is an error.
            if (numCh != spikeFrequencies.NumChannels)
                throw PDebug.Ex(this, "The number of channels has changed in the middle of a run");
            #endregion

            #region Initialize lastSpikeXVals
            // A value of -1 means there is no earlier spike. Resetting at the first block of a
            // trace stops an interval from bridging two traces.
            if (lastSpikeXVals == null || spikeData.BlockInfo.IsFirstBlockOfTrace)
            {
                lastSpikeXVals = new double[spikeData.BlockInfo.NumChannels];
                for (int i = 0; i < lastSpikeXVals.Length; i++)
                {
                    lastSpikeXVals[i] = -1;
                }
            }
            #endregion
            #region * Iterate through all the channels, adding in their spikes
            // The average covers only this packet's intervals, taken across all active channels.
            isiCount = 0;
            isiSum = 0;
            for (int i = 0; i < numCh; i++)
            {
                if (spikeData.BlockInfo.ActiveChannels_ref[i])
                    AddInterspikeIntervals(i, spikeData);
            }
            #endregion
        }

        /// <summary>
        /// Works out the intervals for one channel and passes each one to AddNewPoint. XValues[pre]
        /// is taken as each spike's time. The first interval runs from the previous block's last
        /// spike to this block's first spike, and the rest come from consecutive pairs. Each
        /// interval is stamped with the later spike's time. For example, with a last spike at 10
        /// and new spikes at 12, 15 and 19, the intervals are 2, 3 and 4. They are stamped at 12,
        /// 15 and 19 plus CurrentBlockTime_secs, and 19 is remembered.
        /// </summary>
        public void AddInterspikeIntervals(int channel, TypeSpikeData spikeData)
        {
            double isiFirstElmnt = 0.0;
            double isiTimeStampFirstElmnt = 0.0;
            double isi = 0.0;
            double isiTimeStamp = 0.0;
            Spike tempSpikeFirstElmnt;
            Spike tempSpikeLastElmnt;
            Spike tempSpike;
            int numSpikes = spikeData.SpikesInAllChannels[channel].Count;

            // An empty block leaves the last spike time unchanged, so the next interval spans the
            // gap.
            if (numSpikes == 0)
                return;

            int pre = spikeData.GetPre(channel);

            if (lastSpikeXVals[channel] >= 0)
            {
                tempSpikeFirstElmnt = (Spike)spikeData.SpikesInAllChannels[channel][0];
                isiFirstElmnt = tempSpikeFirstElmnt.Trace.XValues[pre] - lastSpikeXVals[channel];
                isiTimeStampFirstElmnt = tempSpikeFirstElmnt.Trace.XValues[pre] + settings.CurrentBlockTime_secs;
                AddNewPoint(spikeData, channel, isiFirstElmnt, isiTimeStampFirstElmnt);
            }

            if (numSpikes >= 2)
            {
                for (int i = 0; i + 1 < numSpikes; i++)
                {
                    tempSpike = (Spike)spikeData.SpikesInAllChannels[channel][i];
                    tempSpikeLastElmnt = (Spike)spikeData.SpikesInAllChannels[channel][i + 1];

                    isi = tempSpikeLastElmnt.Trace.XValues[pre] - tempSpike.Trace.XValues[pre];
                    isiTimeStamp = tempSpikeLastElmnt.Trace.XValues[pre] + settings.CurrentBlockTime_secs;
                    AddNewPoint(spikeData, channel, isi, isiTimeStamp);
                }
            }

            tempSpikeLastElmnt = (Spike)spikeData.SpikesInAllChannels[channel][numSpikes - 1];
            lastSpikeXVals[channel] = tempSpikeLastElmnt.Trace.XValues[pre];
        }

        /// <summary>
        /// Writes the same interval and time stamp into every cluster slot of the channel, plus one
        /// extra slot at index 0, which the loop reaches with i = -1. With 2 clusters the arrays
        /// have 3 entries. The running cross-channel average is then updated; for example,
        /// intervals 2, 3 and 4 give 9 / 3 = 3.
        /// </summary>
        private void AddNewPoint(TypeSpikeData spikeData, int channel, double isi_ms, double isiTimeStamp_ms)
        {
            double[] timeStamps, vals;
            int i, cluster;

            timeStamps = new double[spikeData.NumClusters(channel) + 1];
            vals = new double[spikeData.NumClusters(channel) + 1];

            for (i = -1; i < spikeData.NumClusters(channel); i++)
            {
                cluster = i + 1;
                timeStamps[cluster] = isiTimeStamp_ms;
                if (isi_ms != Double.NaN)
                    vals[cluster] = isi_ms;
                else
                    vals[cluster] = -1;
            }

            spikeFrequencies.Add(channel, timeStamps, vals);

            isiCount++;
            isiSum += isi_ms;

            lock (ssLock)
                if (isiCount == 0)
                    settings.CrossChannelAveISI_ms = Double.NaN;
                else
                    settings.CrossChannelAveISI_ms = isiSum / isiCount;
        }

        #endregion =============------------------------------------=========================
        #region ================--- MISC METHODS ---========================================
        /// <summary>
        /// The flag is read by UpdateSpikeCount on the next packet.
        /// </summary>
        public void RequestReset()
        {
            requestResetSumSpikes = true;
        }

        #region * InitOnStart/Record/StepFwd/StepBack
        /// <summary>
        /// Dropping the store makes the next packet build a fresh one, so a new run never adds to
        /// the old data.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            spikeFrequencies = null;
            moveLastMarker = false;
            return null;
        }
        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            return null;
        }
        public override string InitOnStepFwdFromStop()
        {
            return InitOnStartFromStop();
        }

        public override void InitOnStepBackFromStop()
        {
            InitOnStartFromStop();
        }
        #endregion * InitOnStart/Record/StepFwd/StepBack

        #region * Load/Save Settings
        /// <summary>
        /// Read the settings for this node from xml and update the node's settings.
        /// </summary>
        /// <param name="tr">The xml file to read the settings from, pointing at beginning of
        /// what is read in by the ReadFromXml function in the settings class.</param>
        public override void ReadSettingsFromXml(System.Xml.XmlTextReader tr)
        {
            lock (ssLock)
                settings.ReadFromXml(tr);
        }

        /// <summary>
        /// Called by Node.Save to have the node save its current settings to the given stream.
        /// </summary>
        /// <param name="sw"></param>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
                settings.SaveToStream(sw);
        }
        #endregion * Load/Save Settings

        /// <summary>
        /// A dirty request resends the current data flagged as dirty, and a clean request resends
        /// it with the normal flag.
        /// </summary>
        public override void UpdateDownstreamTarget(bool dirty)
        {
            if (dirty)
                SendDirtyPacket();
            else
                SendPacket();
        }

        #region * Send Packet(s)
        /// <summary>
        /// Resends the current store without new data. It does nothing until a packet has been
        /// processed and the protocol has a marker list.
        /// </summary>
        public void SendPacket()
        {
            if (spikeFrequencies == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null)
                return;

            TypeCumulativeSpikeFrequencyData spikeData2tx = new TypeCumulativeSpikeFrequencyData(
                spikeFrequencies, spikeData.BlockInfo.ActiveChannels_cpy, protocol.PhaseMarkersList,
                spikeData.BlockInfo.SessionStartTime, spikeData.BlockInfo.StorageNamePrefix, settingsDirty);
            if (settingsDirty)
                settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(spikeData2tx));
        }

        /// <summary>
        /// Send a packet that is flagged as dirty.
        /// </summary>
        public void SendDirtyPacket()
        {
            if (spikeFrequencies == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null)
                return;

            // Cancels any pending marker move.
            moveLastMarker = false;

            // The dirty flag is forced on here, whatever settingsDirty holds.
            TypeCumulativeSpikeFrequencyData spikeData2tx = new TypeCumulativeSpikeFrequencyData(
                spikeFrequencies, spikeData.BlockInfo.ActiveChannels_cpy, protocol.PhaseMarkersList,
                spikeData.BlockInfo.SessionStartTime, spikeData.BlockInfo.StorageNamePrefix, true);
            if (settingsDirty)
                settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(spikeData2tx));
        }
        #endregion * Send Packet(s)
        #endregion =============------------------------------------=========================
    }
}
