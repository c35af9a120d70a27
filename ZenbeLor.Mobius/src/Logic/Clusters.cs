/*
 * An array-backed collection of spike clusters with their mapping targets. Each cluster's MappedTo
 * is either -1 or an index into this same array. For that reason, Delete shifts every mapping
 * above the removed slot down by one and clears any mapping that pointed at it. Merge, Prune and
 * the relevance views all depend on this. A cluster is "relevant" when it passes IsRelevant for a
 * given minimum number of wins. Raw2Relevant and Relevant2Raw convert indexes between the full
 * array and the relevant subset. The set is saved and loaded as binary or CSV, and written as
 * XML-like text.
 */
using System;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Contains a series of squares and their mapping (replaces CentroidClusters).
    /// </summary>
    public class Clusters
    {
        #region ================--- MEMBER DATA ---=========================================

        /// <summary>
        /// All the spike clusters.
        /// </summary>
        private Cluster[] clus;

        #endregion =============----------------------------------=========================
        #region ================--- CONSTRUCTORS ---========================================
        /// <summary>
        /// Creates empty cluster set
        /// </summary>
        public Clusters()
        {
            // A null array means an empty set. NumClusters and the other readers treat it as zero
            // clusters.
            clus = null;
        }

        #endregion =============----------------------------------=========================
        #region ================--- AUXILIARY METHODS ---===================================
        /// <summary>Pull a reference out of the cluster (don't fuck with it)</summary>
        /// <param name="k">0-based index of cluster</param>
        public Cluster GetCluster_ref(int k)
        {
            // An index out of range gives null. Otherwise the stored instance itself is returned,
            // not a copy.
            if (k < 0 || k >= this.NumClusters)
                return null;

            return clus[k];
        }
        #endregion =============----------------------------------=========================
        #region ================--- PROPERTIES ---==========================================

        public int NumClusters
        {
            get
            {
                if (clus != null)
                    return clus.Length;
                return 0;
            }
        }

        public int ClusterSize
        {
            get
            {
                if (NumClusters != 0)
                    return clus[0].Size;
                return 0;
            }
        }

        #endregion =============----------------------------------=========================
        #region ================--- MODIFICATION METHODS ---===============================

        /// <summary>
        /// Delete a centroid from the collection.
        /// </summary>
        /// <param name="clusterIndex">0-based index of cluster to be deleted</param>
        public void Delete(int clusterIndex)
        {
            if (clusterIndex < 0 || clusterIndex >= NumClusters)
                return;
            // Mappings are fixed before the shift. For example, when slot 1 of 4 is deleted, a
            // mapping to 1 becomes -1 and a mapping to 3 becomes 2.
            for (int i = 0; i < clus.Length; i++)
            {
                int mapTarget = clus[i].MappedTo;
                if (mapTarget >= 0)
                {
                    if (mapTarget == clusterIndex)
                        clus[i].MappedTo = -1;
                    else if (mapTarget > clusterIndex)
                        clus[i].MappedTo = mapTarget - 1;
                }
            }
            for (int i = clusterIndex + 1; i < clus.Length; i++)
            {
                clus[i - 1] = (Cluster)clus[i].Clone();
            }
            Array.Resize(ref clus, clus.Length - 1);
        }

        public void Add_cpy(Cluster c)
        {
            // Array.Resize on a null array creates a new array of the requested length, so adding
            // to an empty set works. The clone stops later changes by the caller from reaching the
            // stored cluster.
            Array.Resize(ref clus, this.NumClusters + 1);
            clus[clus.Length - 1] = (Cluster)c.Clone();
        }

        public void Add_ref(Cluster c)
        {
            // The instance is shared with the caller. The loaders use this for clusters they have
            // just created.
            Array.Resize(ref clus, this.NumClusters + 1);
            clus[clus.Length - 1] = c;
        }

        /// <summary>
        /// Merges cluster k with cluster j.
        /// </summary>
        /// <param name="k">Index of first cluster to merge</param>
        /// <param name="j">Index of second cluster to merge</param>
        public void Merge(int k, int j)
        {
            if (k < 0 || k >= this.NumClusters || j < 0 || j >= this.NumClusters)
                return;

            // Cluster j is folded into k and then deleted. When k > j, the merged cluster ends up
            // at index k - 1, and mappings that pointed at j become -1.
            this.clus[k].Merge(this.clus[j]);

            this.Delete(j);
        }

        /// <summary>
        /// Set mapping of all clusters to -1. Used by mapper.
        /// </summary>
        public void ResetMapping()
        {
            for (int i = 0; i < NumClusters; i++)
            {
                clus[i].ResetMapping();
            }
        }
        #endregion =============----------------------------------=========================
        #region ================--- DATA-ACCESS METHODS ---================================

        public int[] GetMapping()
        {
            // An empty set returns null, not an empty array.
            if (NumClusters == 0)
                return null;

            int[] output = new int[NumClusters];
            for (int i = 0; i < NumClusters; i++)
                output[i] = clus[i].MappedTo;

            return output;
        }

        /// <summary>
        /// Returns a 2D list of cluster values.
        /// </summary>
        /// <returns>A 2D array.</returns>
        public double[][] ToArray()
        {
            if (this.NumClusters == 0)
                return null;

            double[][] output = new double[NumClusters][];
            for (int i = 0; i < NumClusters; i++)
            {
                // Values are cloned, so callers cannot change the stored clusters through the
                // result.
                output[i] = (double[])clus[i].Values.Clone();
            }
            return output;
        }
        #endregion =============----------------------------------=========================
        #region ================--- OPERATIONAL METHODS ---================================

        /// <summary>
        /// Call this when it is time to age the centroids.
        /// </summary>
        public void IncrementAge()
        {
            for (int i = 0; i < NumClusters; i++)
            {
                clus[i].IncrementAge();
            }
        }

        /// <summary>
        /// Prune off any clusters we've determined to be noise.
        /// </summary>
        /// <param name="minFreq">Minimum frequency a centroid must have maintained to stay here.</param>
        /// <param name="minPruneWins">How old does a cluster have to be before we can prune it.</param>
        public void Prune(double minFreq, int minPruneWins)
        {
            for (int i = 0; i < NumClusters; i++)
            {
                // Clusters with few wins and a low win frequency are removed. The logged count is
                // the number before deletion.
                if (clus[i].NumWins <= minPruneWins && clus[i].WinFrequency <= minFreq)
                {
                    PDebug.Tag(this, string.Format(
                        "Cluster {0} deleted: numWins: {1}, winFreq: {2}. Now remaining NumClusters: {3}",
                        i, clus[i].NumWins, clus[i].WinFrequency, NumClusters));
                    Delete(i);
                    // Deleting shifts the next cluster into slot i, so slot i is checked again.
                    i--;
                }
            }
        }
        #endregion =============----------------------------------=========================
        #region ================--- ACCOUNTING FOR MIN RELAVANT WINS NUMBER ---=============
        /// <summary>
        /// Mapping target: relative to raw (all clusters) index -> relative
        /// to relevant clusters index
        /// </summary>
        /// <param name="mapTarget">Index of mapping target for a spike, regardless of its cluster. Actually
        ///     an index into array of all clusters for this channel, relevant and irrelevant.</param>
        /// <param name="minWins">Age relevant clusters must be</param>
        /// <returns></returns>
        public int Raw2Relevant(int mapTarget, int minWins)
        {
            int delta;

            if (mapTarget >= this.NumClusters)
                throw PDebug.Ex(this, "Invalid map target index");
            if (mapTarget < 0)
                return mapTarget;
            // A mapping to a cluster that is not relevant has no relevant index and becomes -1.
            if (!this.clus[mapTarget].IsRelevant(minWins))
                return -1;
            delta = 0;
            // Each cluster before the target that is not relevant lowers the index by one. With
            // relevance [R, I, R, R], raw index 3 becomes 2.
            for (int i = 0; i < mapTarget; i++)
            {
                if (!this.clus[i].IsRelevant(minWins))
                {
                    delta++;
                }
            }
            return (mapTarget - delta);
        }

        /// <summary>
        /// Mapping target: relative to relevant -> relative to raw
        /// </summary>
        /// <param name="mapTarget"></param>
        /// <returns></returns>
        public int Relevant2Raw(int mapTarget, int minWins)
        {
            int delta;

            if (mapTarget >= this.NumClusters)
                throw PDebug.Ex(this, "Invalid map target index");
            if (mapTarget < 0)
                return mapTarget;
            delta = 0;
            // Counts the clusters that are not relevant up to the raw position of the target and
            // adds that count to mapTarget.
            for (int i = 0; i <= mapTarget + delta && i < this.NumClusters; i++)
            {
                if (!this.clus[i].IsRelevant(minWins))
                {
                    delta++;
                }
            }
            return (mapTarget + delta);
        }

        /// <summary>
        /// Returns a deep copy of group of relevant clusters
        /// </summary>
        /// <returns></returns>
        public Clusters GetRelevantClusters_cpy(int minWins)
        {
            Clusters res = new Clusters();
            int j = 0;
            for (int i = 0; i < this.NumClusters; i++)
            {
                // j tracks the position of each relevant cluster within res. Its mapping is
                // rewritten to relevant indexing, so a mapping to a cluster that is not relevant
                // becomes -1.
                if (this.clus[i].IsRelevant(minWins))
                {
                    res.Add_cpy(this.clus[i]);
                    res.clus[j].MappedTo = this.Raw2Relevant(this.clus[i].MappedTo, minWins);
                    j++;
                }
            }
            return res;
        }

        #endregion =============----------------------------------=========================

        #region ================--- SERIALIZATION/DESERIALIZATION ---=======================

        /// <summary>
        /// Write the data in this object out to stream. Currently deprecated and not used.
        /// </summary>
        /// <param name="sw"></param>
        public void SaveToStream(StreamWriter sw, int channel)
        {
            // An empty set writes nothing, not even the enclosing element.
            if (NumClusters > 0)
            {
                sw.WriteLine("            <clusters>");
                sw.WriteLine("                <{0}>{1}</{0}>", "channel", channel);
                for (int i = 0; i < NumClusters; i++)
                    clus[i].SaveToStream(sw);
                sw.WriteLine("            </clusters>");
            }
        }

        public void SaveToBinary(BinaryWriter bw)
        {
            // The cluster count is written first as a 32-bit integer, which LoadFromBinary reads
            // back before loading that many clusters.
            bw.Write(NumClusters);
            for (int i = 0; i < NumClusters; i++)
                clus[i].SaveToBinary(bw);
        }

        public static Clusters LoadFromBinary(BinaryReader br)
        {
            Clusters clus = new Clusters();
            int numClusters = br.ReadInt32();
            for (int k = 0; k < numClusters; k++)
                clus.Add_ref(Cluster.LoadFromBinary(br));
            return clus;
        }

        public void SaveToCSV(StreamWriter sw)
        {
            int ind;
            // The layout is a header line "#Centroids,N". Each cluster then gets a blank line and
            // a line that starts with "Centroid," and its 1-based number, followed by the
            // cluster's own CSV output.
            sw.WriteLine("#Centroids," + NumClusters);
            for (int i = 0; i < NumClusters; i++)
            {
                sw.WriteLine();
                ind = i + 1;
                sw.Write("Centroid," + ind);
                clus[i].SaveToCSV(sw);
            }
        }

        /// <summary>
        /// This is Matlab-compatible
        /// </summary>
        /// <param name="sr"></param>
        /// <returns></returns>
        public static Clusters LoadFromCSV(StreamReader sr)
        {
            Clusters clus = new Clusters();
            string nextLine = sr.ReadLine();
            string[] pos = nextLine.Split(',');
            // The cluster count is the second comma-separated field of the header line.
            int numClusters = Convert.ToInt32(pos[1]);
            for (int k = 0; k < numClusters; k++)
            {
                // Two lines are discarded before each cluster's data is read.
                nextLine = sr.ReadLine();
                nextLine = sr.ReadLine();
                clus.Add_ref(Cluster.LoadFromCSV(sr));
            }
            return clus;
        }
        #endregion =============----------------------------------=========================
    }
}
