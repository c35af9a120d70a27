/*
 * Counts spikes per channel and cluster for each normal block and converts the sums into
 * spikes-per-minute points, either once per trace or each time enough block time has built up to
 * fill a binning window. ReceiveDataPacket records the current block position in the settings,
 * seeds and moves phase markers, and passes a cloned settings snapshot to UpdateSpikeCount.
 * UpdateSpikeCount fills the running per-channel sums, AddNewFreqPoint turns them into points on
 * the cumulative data, and ResetSumSpikes and ResetChannelIfNeeded clear them. Settings and phase
 * markers are read and written under ssLock. Every received block, and every resend through
 * SendPacket or SendDirtyPacket, emits the whole cumulative data downstream.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class ComputeBPMNode : BaseConsumerNode
    {
        /// <summary>
        /// Guards settings and phase-marker access between this node's packet handling and other
        /// callers of the public settings field.
        /// </summary>
        public object ssLock = new object();
        public ComputeBMPSettings settings = new ComputeBMPSettings();
        /// <summary>
        /// Accumulated frequency points for the run; null means the next normal block starts a
        /// fresh run.
        /// </summary>
        private CumulativeSpikeFrequencyData spikeFrequencies;
        /// <summary>
        /// Per-channel running sums, all indexed by channel and cleared together by ResetSumSpikes;
        /// in sumSpikes the inner index is cluster + 1, so slot 0 holds unsorted spikes.
        /// </summary>
        private int[] sumBlocks;
        private double[] sumCenterOffset_ms;
        private TypeSpikeData spikeData;
        private int[][] sumSpikes;
        private double[] sumDuration_ms;

        /// <summary>
        /// Set by RequestReset and consumed by the next UpdateSpikeCount, which rebuilds all sums
        /// and the frequency data.
        /// </summary>
        private bool requestResetSumSpikes;

        /// <summary>
        /// Reported to the next outgoing packet and then cleared, so only one packet after a
        /// rebuild carries it.
        /// </summary>
        private bool settingsDirty;

        /// <summary>
        /// When set, the next received block moves the last phase marker to that block's start,
        /// once.
        /// </summary>
        private bool moveLastMarker;

        public ComputeBPMNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            spikeFrequencies = null;
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            double blockStart_secs;
            int bn;
            int tn;

            // Sorted data still carries the raw spike data; only the counts per channel and
            // cluster are used here.
            if (dpea.Data is TypeSpikeData)
                spikeData = (TypeSpikeData) dpea.Data;
            else if (dpea.Data is TypeSortedSpikeData)
                spikeData = ((TypeSortedSpikeData) dpea.Data).SpikeData;
            else
                throw (PDebug.Ex(this, "Invalid data type"));

            if (spikeData.BlockInfo.TypeOfBlock != BlockType.NormalBlock)
                return; //Doesn't make sense to colllect bpm info on any other block type


            object tempLock;
            Monitor.Enter(tempLock=ssLock);
            try
            {
                // Absolute block start in seconds from the trace and block offsets, e.g. trace at
                // 120000 ms plus block at 5000 ms gives 125.0.
                blockStart_secs = (spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds +
                                   spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds)/1000.0;
            }
            finally
            {
                Monitor.Exit(tempLock);
            }
            bn = spikeData.BlockInfo.BlockNumber;
            tn = spikeData.BlockInfo.TraceNumber;
            object tempLock2;
            Monitor.Enter(tempLock2=ssLock);
            try
            {
                // Published under the lock so other holders of ssLock see the block number, trace
                // number and time of the latest block as a consistent set.
                settings.CurrentBlockTime_secs = blockStart_secs;
                settings.CurrentBlockNumber = bn;
                settings.CurrentTraceNumber = tn;
            }
            finally
            {
                Monitor.Exit(tempLock2);
            }
            PhaseMarkers phaseMarkers;
            object tempLock3;
            Monitor.Enter(tempLock3=ssLock);
            try
            {
                phaseMarkers = protocol.PhaseMarkersList;
            }
            finally
            {
                Monitor.Exit(tempLock3);
            }

            // The first block of a run clears old phases and guarantees a Baseline marker at time
            // 0, so later phases always have one before them.
            if (spikeData.BlockInfo.BlockNumber == 0)
            {
                // Delete pre-existing phases - but if there is a phase producer, let it
                // delete the phases instead
                if (!protocol.HasSteppableProducer)
                    protocol.DeleteAllPhases();

                object tempLock4;
                Monitor.Enter(tempLock4=ssLock);
                try
                {
                    // Add a baseline phase marker.
                    if (phaseMarkers.List.Count == 0)
                        phaseMarkers.Append(new PhaseMarkers.PhaseMarker(0, bn, tn, "Baseline"));
                }
                finally
                {
                    Monitor.Exit(tempLock4);
                }
            }

            object tempLock5;
            Monitor.Enter(tempLock5=ssLock);
            try
            {
                if (moveLastMarker)
                {
                    phaseMarkers.MoveLastMarker(blockStart_secs, bn, tn);
                    moveLastMarker = false;
                }
            }
            finally
            {
                Monitor.Exit(tempLock5);
            }


            if (spikeData.BlockInfo.TypeOfBlock == BlockType.NormalBlock)
            {
                //--we need to make a copy so the
                //--ui thread won't change the value
                //--in the middle of this method call
                ComputeBMPSettings snapshotSettings;
                object tempLock6;
                Monitor.Enter(tempLock6=ssLock);
                try
                {
                    // Clone under the lock so the binning window and mode stay fixed for the whole
                    // update, even if the settings change meanwhile.
                    snapshotSettings = (ComputeBMPSettings) settings.Clone();
                }
                finally
                {
                    Monitor.Exit(tempLock6);
                }

                UpdateSpikeCount(spikeData, snapshotSettings);
            }

            // Send new data packet downstream
            TypeCumulativeSpikeFrequencyData sfPacket = new TypeCumulativeSpikeFrequencyData(spikeFrequencies,
                                                                                             spikeData.BlockInfo.
                                                                                                 ActiveChannels_cpy,
                                                                                             phaseMarkers,
                                                                                             spikeData.BlockInfo.
                                                                                                 SessionStartTime,
                                                                                             spikeData.BlockInfo.
                                                                                                 StorageNamePrefix,
                                                                                             settingsDirty);
            if (settingsDirty)
                settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(sfPacket));
        }

        /// <summary>
        /// Adds one block's counts to the running sums of each active channel, then turns the sums
        /// into frequency points according to the snapshot's binning mode.
        /// </summary>
        private void UpdateSpikeCount(TypeSpikeData spikeData, ComputeBMPSettings snapshotSettings)
        {
            int curChan;
            int n;

            // The outer length of SpikesInAllChannels is used as the channel count: it sizes the
            // per-channel arrays and bounds the channel loop.
            int numClusters = spikeData.SpikesInAllChannels.Length;

            // A new run or a requested reset rebuilds every array from this block's channel and
            // cluster counts and flags the next packet as dirty.
            if ((spikeFrequencies == null) || requestResetSumSpikes)
            {
                // Start from beginning
                spikeFrequencies = new CumulativeSpikeFrequencyData(numClusters, spikeData.NumClusters(),
                                                                    snapshotSettings.BinningWindowSize_ms);
                sumDuration_ms = new double[numClusters];
                sumSpikes = new int[numClusters][];
                sumCenterOffset_ms = new double[numClusters];
                sumBlocks = new int[numClusters];

                for (n = 0; n < numClusters; n++)
                    ResetSumSpikes(spikeData, n);

                requestResetSumSpikes = false;
                settingsDirty = true;
                
            }
            
            // We throw an exception here since this should never happen anymore because of the changes that prevent starting
            // a new run when one is already running.

            // This is a cross-check that the number of channels hasn't changed
            // between the first piece of data that we got and the current data.
            if (numClusters != spikeFrequencies.NumChannels)
            {
                
                throw (PDebug.Ex(this, "The number of channels has changed in the middle of a run"));
            }

            // update the number of spikes
            for (curChan = 0; curChan < numClusters; curChan++)
            {
                
                // Inactive channels keep their sums unchanged for this block.
                if (spikeData.BlockInfo.ActiveChannels_ref[curChan])
                {
                    ResetChannelIfNeeded(spikeData, curChan);

                    // Do the actual counting of the number of spikes etc
                    sumDuration_ms[curChan] += System.Math.Round(spikeData.BlockInfo.BlockDuration_ms);
                    // Overwritten rather than summed: it ends up as the end time in ms of the last
                    // block added, e.g. 120000 + 5000 + 2000 = 127000.
                    sumCenterOffset_ms[curChan] = spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds +
                                                  spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds +
                                                  spikeData.BlockInfo.BlockDuration_ms;
                    sumBlocks[curChan]++;

                    // Changing the total cluster numbers during a run can make the cluster count
                    // differ from the size of sumSpikes, which ResetChannelIfNeeded takes care of.
                    for (n = -1; n < spikeData.NumClusters(curChan); n++)
                    {
                        // n = -1 means unsorted
                        Debug.Assert(spikeData.GetCounts(curChan, n) < 1000000000);
                        // Shifted by one so the unsorted count (n = -1) lands in slot 0.
                        sumSpikes[curChan][n + 1] += spikeData.GetCounts(curChan, n);
                    }
                }
            }


            // Let's do the calculation for the NEW block
            if (snapshotSettings.BinningByTrace)
            {
                // In trace mode a point is only made on a trace's last block and covers every
                // block of that trace.
                if (spikeData.BlockInfo.IsLastBlockOfTrace)
                {
                    for (n = 0; n < numClusters; n++)
                        if (spikeData.BlockInfo.ActiveChannels_ref[n])
                            AddNewFreqPoint(spikeData, n);
                }
            }
            else
            {
                for (n = 0; n < numClusters; n++)
                {
                    // Window mode: with a 60000 ms window and 25000 ms blocks, the sum reaches
                    // 75000 on the third block, a point is added and the sums restart at zero, so
                    // the extra 15000 ms is not carried into the next window.
                    if (sumDuration_ms[n] >= snapshotSettings.BinningWindowSize_ms)
                    {
                        AddNewFreqPoint(spikeData, n);
                        ResetSumSpikes(spikeData, n);
                    }
                }
            }

            // Sums never span traces; in window mode a partly filled window at the end of a trace
            // is dropped without a point.
            if (spikeData.BlockInfo.IsLastBlockOfTrace)
            {
                //--reset all of the sums now, so that next block starts fresh
                for (n = 0; n < numClusters; n++)
                    ResetSumSpikes(spikeData, n);
            }
        }

        private void ResetSumSpikes(TypeSpikeData spikeData, int channel)
        {
            sumDuration_ms[channel] = 0;
            // Resizing here also follows any change in the channel's cluster count, with slot 0
            // for unsorted.
            sumSpikes[channel] = new int[spikeData.NumClusters(channel) + 1];
            sumCenterOffset_ms[channel] = 0;
            sumBlocks[channel] = 0;
        }

        /// <summary>
        /// Makes one point per cluster for a channel; every cluster gets the channel's
        /// sumCenterOffset_ms as its x value.
        /// </summary>
        private void AddNewFreqPoint(TypeSpikeData spikeData, int channel)
        {
            double[] sumCenter_secs = new double[spikeData.NumClusters(channel) + 1];
            double[] bpm = new double[spikeData.NumClusters(channel) + 1];
            int n;

            for (n = -1; n < spikeData.NumClusters(channel); n++)
            {
                // n = -1 means unsorted
                int n2 = n + 1;

                sumCenter_secs[n2] = sumCenterOffset_ms[channel];

                if (sumDuration_ms[channel] > 0)
                {
                    //--first do spikes per second
                    bpm[n2] = 1000*sumSpikes[channel][n2]/sumDuration_ms[channel];
                    //--then convert to spikes per minute
                    bpm[n2] *= 60.0;
                }
                else
                {
                    // No recorded duration yields -1 in place of a rate.
                    bpm[n2] = -1;
                }
            }

            spikeFrequencies.Add(channel, sumCenter_secs, bpm);
        }

        // This method will set the numbers of spikes for the channel to 0 if the number of clusters
        // has changed as a result of the user changing the edge or the number of steps.
        private void ResetChannelIfNeeded(TypeSpikeData spikeData, int channel)
        {
            if (spikeFrequencies == null)
                throw (PDebug.Ex(this, "spikeFrequencies is null"));

            if (sumSpikes == null)
                throw (PDebug.Ex(this, "sumSpikes is null"));

            if (spikeData == null)
                throw (PDebug.Ex(this, "spikeData is null"));

            // A changed cluster count restarts that channel's frequency history and spike counts;
            // its duration, block count and end time are kept.
            if ((sumSpikes[channel] == null) || (sumSpikes[channel].Length != spikeData.NumClusters(channel) + 1))
            {
                // Something has changed, so make a fresh start
                spikeFrequencies.ResetChannel(channel, spikeData.NumClusters(channel));
                sumSpikes[channel] = new int[spikeData.NumClusters(channel) + 1];
            }
        }

        /// <summary>
        /// Only sets a flag; the reset happens when the next normal block arrives.
        /// </summary>
        public void RequestReset()
        {
            requestResetSumSpikes = true;
        }

        public override string InitOnStartFromStop()
        {
            // Every start mode clears the frequency data, so the next block rebuilds all sums from
            // scratch.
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

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            object tempLock;
            Monitor.Enter(tempLock=ssLock);
            try
            {
              // Settings are loaded and saved under ssLock, the same lock that guards the snapshot
              // clone taken for each block.
              settings.ReadFromXml(tr);
            }
            finally
            {
                Monitor.Exit(tempLock);    
            }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            object tempLock;
            Monitor.Enter(tempLock=ssLock);
            try
            {
                settings.SaveToStream(sw);
            }
            finally
            {
                Monitor.Exit(tempLock);
                
            }
        }

        public override void MarkPhase(string phaseName)
        {
        }

        /// <summary>
        /// A dirty update resends the data flagged as changed; otherwise the last state is resent
        /// as it stands.
        /// </summary>
        public override void UpdateDownstreamTarget(bool dirty)
        {
            if (dirty)
                SendDirtyPacket();
            else
                SendPacket();
        }

        /// <summary>
        /// Resends the current cumulative data without a new block; does nothing until at least one
        /// block has been processed.
        /// </summary>
        public void SendPacket()
        {
            if (spikeFrequencies == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null)
                return;

            TypeCumulativeSpikeFrequencyData sfPacket =
                new TypeCumulativeSpikeFrequencyData(spikeFrequencies, spikeData.BlockInfo.ActiveChannels_cpy,
                                                     protocol.PhaseMarkersList, spikeData.BlockInfo.SessionStartTime,
                                                     spikeData.BlockInfo.StorageNamePrefix, settingsDirty);
            // The dirty flag goes out with this packet and is then cleared, as in
            // ReceiveDataPacket.
            if (settingsDirty)
                settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(sfPacket));
        }

        public void SendDirtyPacket()
        {
            if (spikeFrequencies == null || spikeData == null || protocol == null || protocol.PhaseMarkersList == null)
                return;

            // A pending marker move is cancelled so the next block leaves the phase markers in
            // place.
            moveLastMarker = false;

            TypeCumulativeSpikeFrequencyData sfPacket =
                new TypeCumulativeSpikeFrequencyData(spikeFrequencies, spikeData.BlockInfo.ActiveChannels_cpy,
                                                     protocol.PhaseMarkersList, spikeData.BlockInfo.SessionStartTime,
                                                     spikeData.BlockInfo.StorageNamePrefix, true);

            if (settingsDirty)
                settingsDirty = false;

            FirePacketReady(new DataPacketEventArgs(sfPacket));
        }
    }
}
