/*
 * Keeps an ordered, resizable list of Cluster objects and handles adding, removing, merging,
 * pruning and saving them. Delete treats each cluster's MappedTo as an index into this same list,
 * with negative values meaning unmapped, and keeps those indices consistent as entries shift down;
 * Merge and Prune both remove through Delete. Raw2Relevant and Relevant2Raw convert between
 * positions in the full list and positions among clusters that pass IsRelevant, and
 * GetRelevantClusters_cpy uses that to build a filtered copy with rewritten mappings. Each loader
 * must read clusters in the order its matching save method wrote them.
 */
using System;
using System.IO;
using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Defines a group of clusters for clustering samples points that are placed
    /// in an N-dimensional space.
	/// </summary>
	public class Clusters
	{
        /// <summary>
        /// Null stands for an empty list; NumClusters reports 0 for it, and Array.Resize in the add
        /// methods allocates a new array from null.
        /// </summary>
        Cluster[] clus;

        public Clusters()
        {
            clus = null; // clus zero length
        }

        /// <summary>
        /// Gain access to the k-th cluster. The caller can modify the object.
        /// This will also the internal copy.
        /// </summary>
        /// <param name="k"></param>
        /// <returns></returns>
        public Cluster GetCluster_ref(int k)
        {
            // Returns the stored object itself, so edits made through it change this list.
            if ((k < 0) || (k >= NumClusters))
                return null;
            return clus[k];
        }

        public int NumClusters
        {
            get
            {
                if (clus == null)
                    return 0;
                return clus.Length;
            }
        }

        public int ClusterSize
        {
            get
            {
                if (NumClusters == 0)
                    return 0;
                // Reports the first cluster's Size only; the other clusters are not checked.
                return clus[0].Size;
            }
        }

        /// <summary>
        /// Remove a cluster from the object
        /// </summary>
        /// <param name="clusterIndex"></param>
        public void Delete(int clusterIndex)
        {
            if ((clusterIndex < 0) || (clusterIndex >= NumClusters))
                return;

            // Fixes mappings before the entries move, e.g. deleting index 2 from five clusters
            // turns MappedTo 2 into -1 and 4 into 3, and leaves 1 and -1 alone.
            for (int i = 0; i < clus.Length; i++)
            {
                int mt = clus[i].MappedTo;
                if (mt >= 0)
                {
                    if (mt == clusterIndex)
                        clus[i].MappedTo = -1; // deleted
                    else if (mt > clusterIndex)
                        clus[i].MappedTo = mt - 1; // list shifted one down
                }
            }

            // Each later slot is refilled with the result of Clone rather than the same reference,
            // so references taken earlier through GetCluster_ref or Add_ref may no longer be the
            // stored objects.
            for (int i = clusterIndex + 1; i < clus.Length; i++)
                clus[i - 1] = (Cluster)clus[i].Clone();

            Array.Resize<Cluster>(ref clus, clus.Length - 1);
        }

        /// <summary>
        /// Add a copy of the cluster
        /// </summary>
        /// <param name="c"></param>
        public void Add_cpy(Cluster c)
        {
            Array.Resize<Cluster>(ref clus, NumClusters + 1);
            clus[clus.Length - 1] = (Cluster)c.Clone();
        }

        /// <summary>
        /// Add a reference to the cluster
        /// </summary>
        /// <param name="c"></param>
        public void Add_ref(Cluster c)
        {
            // Unlike Add_cpy, stores the caller's object, so the caller's later changes show up
            // here.
            Array.Resize<Cluster>(ref clus, NumClusters + 1);
            clus[clus.Length - 1] = c;
        }


        public void Merge(int k, int j)
        {
            if ((k < 0) || (k >= NumClusters) ||
                (j < 0) || (j >= NumClusters))
                return;

            // Delete shifts every later entry down, so when j < k the merged cluster ends up at k
            // - 1, and any mapping that pointed to j becomes -1.
            clus[k].Merge(clus[j]);
            Delete(j);
        }

        public void ResetMapping()
        {
            for (int i = 0; i < NumClusters; i++)
            {
                clus[i].ResetMapping();
            }
        }

        public int[] GetMapping()
        {
            if (NumClusters == 0)
                return null;
            int[] mapping = new int[NumClusters];
            for (int i = 0; i < NumClusters; i++)
            {
                mapping[i] = clus[i].MappedTo;
            }
            return mapping;
        }

        public double[][] ToArray()
        {
            if (NumClusters == 0)
                return null;
            double[][] cents = new double[NumClusters][];
            for (int i = 0; i < NumClusters; i++)
            {
                cents[i] = (double[])clus[i].Values.Clone();
            }
            return cents;
        }

        public void IncrementAge()
        {
            for (int i = 0; i < NumClusters; i++)
            {
                clus[i].IncrementAge();
            }
        }

        /// <summary>
        /// Remove slow rate clusters
        /// </summary>
        /// <param name="minFreq">aveFrequency</param>
        /// <param name="minPruneWins">totalWins</param>
        public void Prune(double minFreq, int minPruneWins)
        {
            for (int i = 0; i < NumClusters; i++)
            {
                // A cluster is removed only when both its win count and its win frequency are at
                // or below the limits.
                if ((clus[i].NumWins <= minPruneWins) && (clus[i].WinFrequency <= minFreq))
                {
                    PDebug.Tag(this, String.Format("Cluster {0} deleted: numWins: {1}, winFreq: {2}. Now remaining NumClusters: {3}",
                        i, clus[i].NumWins, clus[i].WinFrequency, this.NumClusters));
                    Delete(i);
                    // Steps back because Delete moved the next cluster into slot i, and that
                    // cluster has to be checked too.
                    i--;
                }
            }
        }

        public int Raw2Relevant(int mapTarget, int minWins)
        {
            if (mapTarget >= NumClusters)
                throw PDebug.Ex(this, "Invalid map target index");
            // Negative values mean unmapped and pass through unchanged.
            if (mapTarget < 0)
                return mapTarget;

            if (!clus[mapTarget].IsRelevant(minWins))
                return -1;

            // Counts the irrelevant clusters before the target. With relevance T,F,T,F,T, raw
            // index 4 gives 4 - 2 = 2, and raw index 1 gives -1 at the check above.
            int numIrrelevant = 0;
            for (int i = 0; i < mapTarget; i++)
            {
                if (!clus[i].IsRelevant(minWins))
                    numIrrelevant++;
            }

            return mapTarget - numIrrelevant;
        }

        public int Relevant2Raw(int mapTarget, int minWins)
        {
            if (mapTarget >= NumClusters)
                throw PDebug.Ex(this, "Invalid map target index");
            if (mapTarget < 0) // noise -- same
                return mapTarget;

            int numIrrelevant = 0;
            // The bound grows by one for each irrelevant cluster found, so skipped slots are
            // covered. With T,F,T,F,T, relevant index 2 counts irrelevant clusters at 1 and 3 and
            // returns raw index 4.
            for (int i = 0; (i <= mapTarget + numIrrelevant) && (i < NumClusters); i++)
            {
                if (!clus[i].IsRelevant(minWins))
                    numIrrelevant++;
            }

            return mapTarget + numIrrelevant;
        }

        /// <summary>
        /// Create a copy of clusters with all irrelevant clusters removed AND 
        /// with updated maps.
        /// </summary>
        /// <param name="minWins"></param>
        /// <returns></returns>
        public Clusters GetRelevantClusters_cpy(int minWins)
        {            
            // A "Map to" cluster may have fewer total wins than minWins (is non-relevant).
            // In that case the map is set to "not mapped". Otherwise it is mapped
            // to the index in the SURVIVOR list.

            Clusters out_Clusters = new Clusters();
            int out_ClusterIndex = 0;
            for (int i = 0; i < NumClusters; i++)
            {
                if (clus[i].IsRelevant(minWins))
                {
                    out_Clusters.Add_cpy(clus[i]);                    
                    // Changes the copy's mapping only. A target that fails IsRelevant becomes -1;
                    // otherwise the mapping becomes that target's index in the filtered list. If
                    // no cluster passes, the result is an empty Clusters, not null.
                    out_Clusters.clus[out_ClusterIndex].MappedTo = Raw2Relevant(clus[i].MappedTo, minWins);
                    out_ClusterIndex++;
                }
            }

            return out_Clusters;
        }

        public void SaveToStream(StreamWriter sw, int channel)
        {
            // An empty list writes nothing, not even the channel element.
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
            // Writes the count first so that LoadFromBinary knows how many clusters to read; a
            // count of 0 loads back as an empty list.
            bw.Write(NumClusters);
            for (int i = 0; i < NumClusters; i++)
                clus[i].SaveToBinary(bw);
        }

        public static Clusters LoadFromBinary(BinaryReader br)
        {
            Clusters cs = new Clusters();
            int numClust = br.ReadInt32();
            for (int i = 0; i < numClust; i++)
            {
                // A freshly loaded cluster belongs to no one else, so the stored reference is
                // enough and no copy is made.
                cs.Add_ref(Cluster.LoadFromBinary(br));
            }
            return cs;
        }

        public void SaveToCSV(StreamWriter sw)
        {
            sw.WriteLine("#Centroids," + NumClusters);
            int centroidNumber = 0;
            for (int i = 0; i < NumClusters; i++)
            {
                sw.WriteLine();
                // Numbers are one-based, so the cluster at index 0 is labelled 1.
                centroidNumber = i + 1;
                sw.Write("Centroid," + centroidNumber);
                clus[i].SaveToCSV(sw);
            }
        }

        public static Clusters LoadFromCSV(StreamReader sr)
        {
            Clusters cs = new Clusters();
            String str = sr.ReadLine();
            string[] split = str.Split(new Char[] { ',' });
            // Takes the second comma-separated field of the "#Centroids,n" header as the count.
            int numClust = Convert.ToInt32(split[1]);
            for (int i = 0; i < numClust; i++)
            {
                // These two reads match the blank line and the line beginning "Centroid," that
                // SaveToCSV writes before each cluster.
                str = sr.ReadLine(); // skip blank line
                str = sr.ReadLine(); // skip centriod line
                cs.Add_ref(Cluster.LoadFromCSV(sr));
            }
            return cs;
        }
	}
}
