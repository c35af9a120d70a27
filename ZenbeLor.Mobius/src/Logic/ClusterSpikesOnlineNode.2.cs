/*
 * Sorts incoming spike waveforms into per-channel clusters as they arrive and passes the labelled
 * spikes downstream. For each packet, ReceiveDataPacket may first reset all clusters or load
 * centroids once from a CSV file. Then, under ssLock, it trains clusters by shift-tolerant
 * nearest-centroid matching, merges near-identical clusters, prunes, and labels every spike
 * against the clusters that qualify. Last, it fires a sorted packet carrying the cluster means.
 * Training and labelling share one distance search built from ShiftSpike, ComputeDists,
 * FindClosestClusterToSpike and FindClosestClusterToShiftedSpike. On stop, the centroids are
 * written back to the CSV file whose name comes from the last packet's session data.
 */
using System;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

using System.IO;
using ZenbeLor.Mobius.Logic.Tools;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Logic {
    public class ClusterSpikesOnlineNode : BaseConsumerNode {
        // Settings, state, settings locks
        public object ssLock = new object();
        /// <summary>
        /// Built with the per-channel cluster limit; every read or write of settings and state in
        /// this class goes through ssLock, and the field is public so other code can take the same
        /// lock.
        /// </summary>
        public ClusterSpikesOnlineSettings settings = new ClusterSpikesOnlineSettings(maxNumClusters);
        public ClusterSpikesOnlineState state = new ClusterSpikesOnlineState();

        /// <summary>
        /// Fixes the size of centroidsEmpty; CentroidsEmpty reports any channel outside 0 to 63 as
        /// empty instead of indexing past the array.
        /// </summary>
        const int nChannels = 64;
        /// <summary>
        /// ClusterSpike stops creating clusters on a channel once it holds this many, so later
        /// unmatched spikes on that channel are not used for training.
        /// </summary>
        const int maxNumClusters = 20; // per channel
        /// <summary>
        /// Passed to Cluster.Update on every centroid update in ClusterSpike.
        /// </summary>
        const int maxNj = 100;
        /// <summary>
        /// Largest sample offset tried in each direction, giving five alignments per spike (0, +1,
        /// -1, +2, -2); also handed to Recenter after each update.
        /// </summary>
        const int maxShift = 2;
        const int maxClusterShift = 8;

        /// <summary>
        /// Taken from the latest packet with at least one active channel, so it stays null until
        /// such a packet arrives.
        /// </summary>
        bool[] activeChannels;
        /// <summary>
        /// When set, the next packet clears every channel's clusters on the dataflow thread before
        /// any other step.
        /// </summary>
        bool resetRequested;

        DataPacketEventArgs dpeaLast;
        /// <summary>
        /// Set after the first load attempt even when the file could not be opened or read, and
        /// ResetClusters leaves it set, so loading happens at most once per node instance.
        /// </summary>
        private bool haveLoadedCentroids;
        /// <summary>
        /// True per channel until ClusterSpike adds that channel's first cluster; ResetClusters
        /// sets every entry back to true.
        /// </summary>
        bool[] centroidsEmpty = new bool[nChannels];

        /// <summary>
        /// Sum of cluster counts from the previous packet; starting at -1, which no non-negative
        /// sum equals, makes the first packet report new clusters.
        /// </summary>
        private int previousSumNumClusters = -1;

        public ClusterSpikesOnlineNode(Node node, Protocol protocol)
            : base(node, protocol) {
            // Starts with empty clusters and unfrozen centroids; the UI refresh inside
            // ResetClusters only runs once a UI is attached.
            ResetClusters();
        }

        #region Node

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) {
            // Enforce handling from the dataflow thread rather than the UI thread
            if (resetRequested) {
                // Cleared before resetting so that one request causes exactly one reset.
                resetRequested = false;
                ResetClusters();
            }

            // Load initial clusters if we've selected that option and havent have done so
            lock (ssLock) { // for state access
                // Deferred to the first packet because the file name needs that packet's session
                // start time and prefix. LoadClustersFile and OpenOutputFile lock ssLock again,
                // and C# locks are re-entrant on the same thread, so this nesting does not block.
                if (haveLoadedCentroids == false &&
                        settings.FilenameEnabled) {
                    LoadClustersFile(dpea);
                    haveLoadedCentroids = true;
                }
            }
            dpeaLast = dpea; // Hold on to this so that we can save centroids on stop

            // Label a copy: the input packet is shared with the other receivers and stays unchanged
            TypeSpikeData spikeData = new TypeSpikeData((TypeSpikeData)dpea.Data);
            // A packet with no active channels ends here: no clustering, no display update and no
            // output packet.
            if (spikeData.BlockInfo.NumActiveChannels == 0) {
                PDebug.Tag(this, "No active channels.");
                return;
            }

            // Runs before training so centroids of a different length are cleared before any new
            // spike is compared with them.
            ResetClustersOnSpikesMismatch(spikeData);

            // Select the data to work with for the remainder of this function
            TypeClusterMeans newClusterMeans = null;
            lock (ssLock) { // for state access
                activeChannels = spikeData.BlockInfo.ActiveChannels_ref;

                int numChannels = spikeData.BlockInfo.NumChannels;
                double samplingPeriod_ms = 1 / spikeData.BlockInfo.SamplingFreq_Hz * 1000;

                // Centroids learn only from new forward blocks and only while not frozen. Other
                // blocks, and frozen periods, still go through merging, pruning and labelling
                // below.
                if (!settings.FreezeCentroids &&
                        spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardNew) {

                    for (int channel = 0; channel < numChannels; channel++) {
                        if (activeChannels[channel]) {
                            int numSpikes = spikeData.NumSpikesInChannel(channel);
                            for (int spikenum = 0; spikenum < numSpikes; spikenum++) {
                                ClusterSpike(spikeData.GetSpikeVector(channel, spikenum),
                                    spikeData.GetSpike(channel, spikenum).Sign,
                                    spikeData.GetSpike(channel, spikenum).PreSize_pts,
                                    spikeData.GetPosThreshold_mV(channel),
                                    spikeData.GetNegThreshold_mV(channel),
                                    state.ClustersAllChannels.GetClusters_ref(channel),
                                    settings,
                                    channel,
                                    samplingPeriod_ms);
                            }
                        }
                    }
                }
                // End online clustering
                // Begin cleanup of centroids
                for (int channel = 0; channel < numChannels; channel++) {
                    if (activeChannels[channel]) {
                        // Merging runs on every active channel for every packet, even when
                        // training was skipped above.
                        MergeClusters(state.ClustersAllChannels.GetClusters_ref(channel),
                            settings.MaxDistance,
                            spikeData.GetPre(channel),
                            spikeData.GetPosThreshold_mV(channel),
                            spikeData.GetNegThreshold_mV(channel),
                            settings.MinNumSpikes);
                    }
                }

                const double pruneThreshold = 0.01;
                for (int channel = 0; channel < numChannels; channel++) {
                    if (activeChannels[channel]) {
                        state.ClustersAllChannels.GetClusters_ref(channel).Prune(pruneThreshold, 1);
                    }
                }
                // Labels and cluster means use only the clusters that GetRelevantClusters_cpy
                // selects for MinNumSpikes, not every trained cluster; the index mapping travels
                // with the means.
                ClustersAllChannels prunedCAC = state.ClustersAllChannels.GetRelevantClusters_cpy(settings.MinNumSpikes);
                newClusterMeans = new TypeClusterMeans(prunedCAC.ToArray(), prunedCAC.GetMapping());
                LabelAllSpikes(prunedCAC, ref spikeData, settings);
            }

            // Flags the packet when the total cluster count over all channels differs from the
            // previous packet's. For example, a sum of 5 followed by 6 gives true, while 6
            // followed by 6 gives false.
            bool hasNewClusters = previousSumNumClusters != spikeData.SumNumClusters();
            spikeData.HasNewClusters = hasNewClusters;

            TypeSortedSpikeData spikeData_sorted = new TypeSortedSpikeData(spikeData, newClusterMeans);

            // Stored only after the output is built, so the next packet compares against this
            // packet's sum.
            previousSumNumClusters = spikeData.SumNumClusters();

            // The display is refreshed before the packet goes downstream.
            iNodeUi.UpdateDisplay();
            DataPacketEventArgs dpea_Out = new DataPacketEventArgs(spikeData_sorted);
            FirePacketReady(dpea_Out);
        }

        // Make copy of activeChannels and return, in case it is modified during
        // its use by an external party
        public bool[] ActiveChannels_cpy {
            get {
                // Hands out a clone so callers cannot alter the array the node reads; gives null
                // before any packet with an active channel has arrived.
                if (activeChannels != null)
                    return (bool[])activeChannels.Clone();
                else
                    return null;
            }
        }

        public bool CentroidsEmpty(int channel) {
            // An out-of-range channel reads as empty rather than throwing.
            if (channel < 0 || channel >= nChannels) {
                return true;
            }
            return centroidsEmpty[channel];
        }

        public int MaxNumClusters {
            get {
                return maxNumClusters;
            }
        }

        private void ResetClustersOnSpikesMismatch(TypeSpikeData spikeData) {
            // Reset clusters if the length of spikes are not equal.
            // This can happen easily if waveform duration changes in the middle of an
            // experiment, because we save clusters in a .csv file, and if we reload the
            // clusters, we're not guaranteed to have the same # of samples in each spike.
            // Note: we do checking in terms of samples rather than duration of time in
            // seconds
            bool resetClusters = false;

            lock (ssLock) { // for state access
                bool[] activeChannels = spikeData.BlockInfo.ActiveChannels_ref;
                int numChannels = spikeData.BlockInfo.NumChannels;
                // Only the first spike of each active channel is compared with that channel's
                // cluster size. Channels with no clusters, or with no first spike vector, are
                // skipped.
                for (int channel = 0; channel < numChannels; channel++) {
                    if (activeChannels[channel]) {
                        double[] spike0 = spikeData.GetSpikeVector(channel, 0);
                        if (spike0 != null && state.ClustersAllChannels.NumClusters(channel) != 0
                                && spike0.Length != state.ClustersAllChannels.ClusterSize(channel)) {
                            resetClusters = true;
                            PDebug.Tag(this, "Clusters reset due to spike length mismatch");
                            // Stops at the first mismatch because one reset clears every channel
                            // at once.
                            break;
                        }
                    }
                }
            }

            // Called after leaving the lock; ResetClusters takes ssLock itself.
            if (resetClusters) {
                ResetClusters();
            }
        }

        /// <summary>
        /// Writes a label into every spike of each active channel. The label is -1 when no cluster
        /// is close enough or none shares the spike's sign, -2 when the mapping marks the matched
        /// cluster -2, the matched index itself when the mapping holds -1, and otherwise the mapped
        /// index. Distances are measured against localClustersAllChannels, while the mapping is
        /// read from state under ssLock.
        /// </summary>
        private void LabelAllSpikes(ClustersAllChannels localClustersAllChannels,
                                    ref TypeSpikeData spikeData,
                                    ClusterSpikesOnlineSettings snapshotSettings) {
            // Assume settings has already been locked by the calling function

            int[][] mapping;
            bool[] activeChannels;
            lock (ssLock) {
                mapping = state.ClustersAllChannels.GetMapping();
                activeChannels = spikeData.BlockInfo.ActiveChannels_ref;
            }

            int numChannels = spikeData.BlockInfo.NumChannels;
            for (int channel = 0; channel < numChannels; channel++) {
                if (activeChannels[channel]) {
                    // The per-channel count set here is what SumNumClusters totals back in
                    // ReceiveDataPacket.
                    spikeData.SetNumClusters(channel, localClustersAllChannels.NumClusters(channel));

                    int numSpikes = spikeData.NumSpikesInChannel(channel);
                    for (int spikenum = 0; spikenum < numSpikes; spikenum++) {
                        int bestClusterIndex;
                        int bestShift;
                        double dist;

                        LabelSpike(spikeData.GetSpikeVector(channel, spikenum),
                            spikeData.GetSpike(channel, spikenum).Sign,
                            spikeData.GetSpike(channel, spikenum).PreSize_pts,
                            spikeData.GetPosThreshold_mV(channel),
                            spikeData.GetNegThreshold_mV(channel),
                            localClustersAllChannels.GetClusters_ref(channel),
                            out bestClusterIndex,
                            out bestShift, out dist, snapshotSettings);

                        if (bestClusterIndex == -1) {
                            spikeData.GetSpike(channel, spikenum).Cluster = -1;
                            continue;
                        } else if (mapping[channel][bestClusterIndex] == -2) {
                            // Deleted
                            spikeData.GetSpike(channel, spikenum).Cluster = -2;
                            continue;
                        }
                        else if (mapping[channel][bestClusterIndex] == -1) {
                            // Removed from pool, so no remapping required, leave (cluster number unchanged)
                            spikeData.GetSpike(channel, spikenum).Cluster = bestClusterIndex;
                            continue;
                        }
                        else {
                            spikeData.GetSpike(channel, spikenum).Cluster = mapping[channel][bestClusterIndex];
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears every channel's clusters and unfreezes centroids under the lock, then marks every
        /// channel empty and refreshes the UI settings when a UI is attached. Centroids loaded from
        /// a file are discarded too, and they are not reloaded afterwards.
        /// </summary>
        public void ResetClusters() {
            lock (ssLock) {
                state.ClustersAllChannels.Reset();
                settings.FreezeCentroids = false;
            }

            for (int channel = 0; channel < nChannels; channel++) {
                centroidsEmpty[channel] = true;
            }

            if (iNodeUi != null) {
                iNodeUi.SetSettings(); // Updates the icon
            }
        }

        /// <summary>
        /// Builds a new array where sample i comes from spike[i - shift], padding with zeros
        /// wherever that index falls outside; a positive shift delays the waveform. With samples
        /// [a,b,c,d], a shift of 1 gives [0,a,b,c] and a shift of -1 gives [b,c,d,0]. The input
        /// array is not written.
        /// </summary>
        void ShiftSpike(double[] spike, int shift, out double[] shiftedSpike) {
            if (spike == null) {
                shiftedSpike = null;
                return;
            }

            int nSamples = spike.Length;
            shiftedSpike = new double[nSamples];

            for (int i = 0; i < nSamples; i++) {
                int newI = i - shift;
                if (newI >= 0 && newI < nSamples) {
                    shiftedSpike[i] = spike[newI];
                }
                else {
                    // Pad with zeros
                    shiftedSpike[i] = 0;
                }
            }
        }

        void ComputeDists(double[] spike, Clusters clusters, int pre, double posThreshold, double negThreshold, out double[] dists) {
            // Compute the Dist from the given spike to every cluster.
            // If there is no spike or there are no clusters yet, return null.
            if (spike == null || spike.Length < 1 || clusters.NumClusters < 1) {
                dists = null;
                return;
            }

            dists = new double[clusters.NumClusters];

            for (int i = 0; i < clusters.NumClusters; i++) {
                Cluster tmpCluster = clusters.GetCluster_ref(i);
                // Clusters with Sign 1 use the positive threshold and all others use the magnitude
                // of the negative one, so a negThreshold of -0.05 becomes 0.05. Distances are
                // filled for every cluster whatever its sign; filtering happens in the caller.
                double signThreshold = (tmpCluster.Sign == 1) ? posThreshold : Math.Abs(negThreshold);
                dists[i] = tmpCluster.Dist(spike, pre, signThreshold);
            }
        }

        void FindClosestClusterToSpike(double[] spike, int spikeSign, Clusters clusters, int pre, double posThreshold, double negThreshold,
                out int closestClusterIndex, out double dist) {
            // Find the index of the cluster whose Dist is the minimum for the given
            // spike. Return that Dist, as well. If there are no clusters yet, return
            // (-1, -1).
            if (spike == null || clusters.NumClusters < 1) {
                closestClusterIndex = -1;
                dist = -1;
                return;
            }

            double[] dists;
            ComputeDists(spike, clusters, pre, posThreshold, negThreshold, out dists);

            // Only clusters whose Sign equals spikeSign compete, and cnt lets the first such
            // cluster seed the minimum. Ties keep the lower index. For example, signs [1,-1,1]
            // with distances [3,1,2] and spikeSign 1 give index 2 and distance 2.
            int cnt = 0;
            int bestIndex = -1;
            for (int i = 0; i < clusters.NumClusters; i++) {
                if (spikeSign == clusters.GetCluster_ref(i).Sign) {
                    if (cnt == 0 || dists[i] < dists[bestIndex]) { // First one or a new minimum
                        bestIndex = i;
                    }
                    cnt++;
                }
            }
            closestClusterIndex = bestIndex;
            if (bestIndex == -1) {
                dist = -1;
            }
            else {
                dist = dists[bestIndex];
            }
        }

        /// <summary>
        /// Tries the shifts in the order 0, +1, -1, +2, -2 and keeps the first strictly smaller
        /// distance, so ties favour the shift tried earlier. For example, distances 1.2, 0.9, 1.0,
        /// 0.9, 1.5 give shift +1 at 0.9.
        /// </summary>
        void FindClosestClusterToShiftedSpike(double[] spike, int spikeSign, Clusters clusters, int pre,
                                         double posThreshold, double negThreshold,
                                         out int bestClusterIndex, out double bestDist, out int bestShift) {
            // returns the index of the cluster, the distance, and the amount of shift

            if (spike == null || clusters.NumClusters < 1) {
                bestClusterIndex = -1;
                bestDist = -1;
                bestShift = 0; // arbitrary
                return;
            }

            double dist;
            int clusterIndex;
            int shift = 0;

            double[] shiftedSpike;
            ShiftSpike(spike, shift, out shiftedSpike);
            FindClosestClusterToSpike(shiftedSpike, spikeSign, clusters, pre, posThreshold, negThreshold,
                out clusterIndex, out dist);

            // -1 here means no cluster shares the spike's sign. The sign filter does not depend on
            // the shift, so the search ends with index -1 and distance -1.
            if (clusterIndex == -1) {
                bestClusterIndex = -1;
                bestDist = -1;
                bestShift = 0; // arbitrary;
                return;
            }

            bestClusterIndex = clusterIndex;
            bestShift = shift;
            bestDist = dist;

            for (int nextShift = 1; nextShift <= maxShift; nextShift++) {

                shift = nextShift;
                ShiftSpike(spike, shift, out shiftedSpike);
                FindClosestClusterToSpike(shiftedSpike, spikeSign, clusters, pre, posThreshold, negThreshold,
                    out clusterIndex, out dist);

                if (clusterIndex == -1) {
                    bestClusterIndex = -1;
                    bestDist = -1;
                    bestShift = 0; // arbitrary;
                    return;
                }
                if (dist < bestDist) {
                    bestClusterIndex = clusterIndex;
                    bestDist = dist;
                    bestShift = shift;
                }

                shift = -nextShift; // negative
                ShiftSpike(spike, shift, out shiftedSpike);
                FindClosestClusterToSpike(shiftedSpike, spikeSign, clusters, pre, posThreshold, negThreshold,
                    out clusterIndex, out dist);

                if (clusterIndex == -1) {
                    bestClusterIndex = -1;
                    bestDist = -1;
                    bestShift = 0; // arbitrary;
                    return;
                }
                if (dist < bestDist) {
                    bestClusterIndex = clusterIndex;
                    bestDist = dist;
                    bestShift = shift;
                }
            }
        }

        /// <summary>
        /// Trains one channel's clusters with one spike. A match needs a same-sign cluster closer
        /// than MaxDistance; that cluster then gains a win, its centroid is updated with the spike
        /// moved by the best shift, and Recenter runs with pre and maxShift. Without a match, a new
        /// cluster is seeded from the unshifted spike, unless the channel already holds
        /// maxNumClusters.
        /// </summary>
        void ClusterSpike(double[] spike, int spikeSign, int pre, double posThreshold, double negThreshold, Clusters clusters,
            ClusterSpikesOnlineSettings snapshotSettings,
            int channel, double samplingPeriod_ms) {
            if (spike == null)
                return;

            // Find the closest cluster to the spike and the distance/best shift
            int bestClusterIndex;
            double dist;
            int shift;

            FindClosestClusterToShiftedSpike(spike, spikeSign, clusters, pre,
                    posThreshold, negThreshold, out bestClusterIndex, out dist, out shift);

            // Decide whether to expand/update a cluster or create a new cluster
            if ((bestClusterIndex != -1) &&
                (dist < snapshotSettings.MaxDistance)) { // Expand/update the cluster
                Cluster c;
                c = clusters.GetCluster_ref(bestClusterIndex);
                c.IncrementWins();

                // Update the centroid of the cluster
                double[] shifted_spike;
                // The shift that produced the best distance also aligns the spike before it
                // reaches Update, so the centroid is changed in the same alignment that was
                // matched.
                ShiftSpike(spike, shift, out shifted_spike);
                c.Update(shifted_spike, maxNj);

                // Re-center such that both max/min are included
                c.Recenter(pre, maxShift);
            }
            else { // Create a new cluster and add it to the list of clusters
                if (clusters.NumClusters < maxNumClusters) {
                    Cluster newCluster = new Cluster(spike, spikeSign, samplingPeriod_ms);

                    clusters.Add_cpy(newCluster);
                    // A count of 1 right after adding means this is the channel's first cluster,
                    // so the channel stops reporting empty centroids.
                    if (clusters.NumClusters == 1) {
                        centroidsEmpty[channel] = false;
                    }
                }
            }

            // If the closest is chosen, still need to update the age of all of the clusters
            clusters.IncrementAge();
        }

        /// <summary>
        /// Uses the same shifted search as training but changes nothing in clusters. A best
        /// distance above MaxDistance turns the result into index -1, shift 0 and distance -1.
        /// </summary>
        void LabelSpike(double[] spike, int spikeSign, int pre,
                         double posThreshold, double negThreshold, Clusters clusters,
                         out int bestClusterIndex, out int bestShift, out double dist,
                         ClusterSpikesOnlineSettings snapshotSettings) {

            // Find the closest cluster to the spike and the distance/best shift
            FindClosestClusterToShiftedSpike(spike, spikeSign, clusters, pre,
                    posThreshold, negThreshold, out bestClusterIndex, out dist, out bestShift);

            // bestIndex = -1 if there are no clusters
            if (dist > snapshotSettings.MaxDistance) {
                bestClusterIndex = -1; // It couldn't be assigned to any cluster
                bestShift = 0; // arbitrary
                dist = -1; // so saved value is predictable
            }
        }

        void MergeClusters(Clusters clusters, double maxDist, int pre, double posThreshold, double negThreshold, int minWins) {
            // Look for candidate pairs, then between each pair, check the distance.
            // If the distance is less than some constant of maxDist, merge the two.
            // Do not merge any two clusters that each have less than minWins.
            double validMergeDist = 0.5 * maxDist; // Made up heuristic.

            // Pairs are visited with iA below iB, and NumClusters is re-read on every test, so the
            // loop bounds follow any change Merge makes to the count. With MaxDistance 4, two
            // same-sign clusters that both have enough wins merge when their distance is under 2.
            for (int iA = 0; iA < clusters.NumClusters; iA++) {
                for (int iB = iA + 1; iB < clusters.NumClusters; iB++) {
                    if ((clusters.GetCluster_ref(iA).Sign == clusters.GetCluster_ref(iB).Sign) &&
                        (clusters.GetCluster_ref(iA).NumWins >= minWins) &&
                        (clusters.GetCluster_ref(iB).NumWins >= minWins)) {
                        Cluster cA = clusters.GetCluster_ref(iA);
                        Cluster cB = clusters.GetCluster_ref(iB);
                        // The distance runs from cA's centroid to cB's values, using the threshold
                        // chosen by cA's sign.
                        double signThreshold = (cA.Sign == 1) ? posThreshold : Math.Abs(negThreshold);
                        double thisDist = cA.Dist(cB.Values, pre, signThreshold);
                        if (thisDist < validMergeDist) {
                            clusters.Merge(iA, iB);
                            PDebug.Tag(this, String.Format("Merged: {0} and {1}", iA, iB));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the owning protocol's settings object itself.
        /// </summary>
        public ProtocolSettings ProtocolSettings {
            get { return protocol.settings; }
        }

        #endregion

        #region BaseNode

        /// <summary>
        /// Taking ssLock means settings cannot change while ReceiveDataPacket is inside one of its
        /// locked sections.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr) {
            lock (ssLock) {
                settings.ReadFromXml(tr);
            }
        }

        public override void SaveSettingsToStream(StreamWriter swSettings) {
            lock (ssLock) {
                settings.SaveToStream(swSettings);
            }
        }

        /// <summary>
        /// Saves only when protocol output and the centroid file option are both enabled. The last
        /// packet supplies the file name, so nothing is written if no packet ever arrived.
        /// </summary>
        protected override void CleanupOnStop() {
            if (protocol.settings.OutputEnabled && settings.FilenameEnabled) {
                SaveClustersFile(dpeaLast);
            }
        }
        #endregion

        #region *.CSV file management
        /// <summary>
        /// Writes the centroids from state as CSV into the file from OpenOutputFile. The stream is
        /// truncated first because OpenOrCreate keeps existing content, and a shorter write would
        /// otherwise leave old rows at the end. Errors are logged and the streams are closed;
        /// nothing is rethrown.
        /// </summary>
        void SaveClustersFile(DataPacketEventArgs dpea) {
            Stream fd = null;
            StreamWriter sw = null;
            try {
                lock (ssLock) {
                    if (dpea != null && dpea.Data != null) {
                        fd = OpenOutputFile(((ITypeSaveSpikeData)dpea.Data).SessionStartTime,
                                            ((ITypeSaveSpikeData)dpea.Data).FileNamePrefix);
                        sw = null;
                        if (fd != null) {
                            fd.SetLength(0);
                            sw = new StreamWriter(fd);
                        }

                        if (sw != null) {
                            state.ClustersAllChannels.SaveToCSV(sw);
                            sw.Close();
                        }
                        if (fd != null)
                            fd.Close();
                    }
                }
            }
            catch (Exception ex) {
                PDebug.Tag(ex.Message);
                if (sw != null)
                    sw.Close();
                if (fd != null)
                    fd.Close();
            }
        }

        /// <summary>
        /// Reads centroids into state from the same file name used for saving. OpenOutputFile opens
        /// with OpenOrCreate, so a missing file is created empty before it is read. Errors are
        /// logged and swallowed rather than passed to the caller.
        /// </summary>
        public void LoadClustersFile(DataPacketEventArgs dpea) {
            Stream fd = null;
            StreamReader sr = null;
            try {
                lock (ssLock) {
                    if (dpea != null && dpea.Data != null) {
                        fd = OpenOutputFile(((ITypeSaveSpikeData)dpea.Data).SessionStartTime,
                                            ((ITypeSaveSpikeData)dpea.Data).FileNamePrefix);
                        if (fd != null)
                            sr = new StreamReader(fd);

                        if (sr != null)
                            state.ClustersAllChannels.LoadFromCSV(sr);

                        if (sr != null)
                            sr.Close();
                        if (fd != null)
                            fd.Close();
                    }
                }
            }
            catch (Exception ex) {
                PDebug.Tag(ex.Message);
                if (sr != null)
                    sr.Close();
                if (fd != null)
                    fd.Close();
            }
        }

        /// <summary>
        /// Builds the file name from the base directory, session prefix, workflow name, node
        /// identity, output version and the configured centroid file name with a csv extension. It
        /// then opens the file for exclusive read and write, creating it if absent. On failure it
        /// logs, shows a message box that blocks the calling thread until dismissed, and returns
        /// null, which both callers treat as nothing to read or write.
        /// </summary>
        Stream OpenOutputFile(DateTime sessionStartTime, string fileNamePrefix) {
            Stream fs = null;
            string clustersFilename = null;

            lock (ssLock) {
                // Only the configured file name is read under the lock; every other part of the
                // name comes from the protocol and the node.
                clustersFilename = settings.CentroidsFilename;
            }

            string fileName = StringAids.GenerateFileName(
                    protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + fileNamePrefix,
                    protocol.settings.WorkflowBaseName,
                    node.Name,
                    StringAids.GetIDNumber(node.Id),
                    node.CustomName,
                    Convert.ToString(protocol.settings.OutputVersion),
                    "cluster centroids",
                    clustersFilename,
                    "csv");
            try {
                fs = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (Exception ex) {
                PDebug.Tag(ex.Message);
                MessageBox.Show("Failed to open cluster centroids file.");
                if (fs != null)
                    fs.Close();
                fs = null;
            }
            return fs;
        }
        #endregion
    }
}
