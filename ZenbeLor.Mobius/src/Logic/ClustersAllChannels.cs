/*
 * Holds one Clusters object for each of a fixed 64 channels and runs every bulk operation over all
 * of them in channel order. Reset, which the constructor calls, fills every slot with a new empty
 * Clusters, so the methods that loop over the channels rely on no slot being null. The binary and
 * CSV methods rewind the underlying stream to position 0 and then write or read the channels in
 * the same order 0 to 63, so a file only reads back correctly with the method that matches the one
 * that wrote it.
 */
using System.IO;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class ClustersAllChannels
    {
        /// <summary>
        /// Every array built here has exactly this length, and any channel argument outside 0 to 63
        /// throws IndexOutOfRangeException.
        /// </summary>
        private const int nChannels = 64;
        private Clusters[] clus;

        public ClustersAllChannels()
        {
            Reset();
        }

        // Only for performance... for the low level code.
        public Clusters GetClusters_ref(int channel)
        {
            // The stored object itself is returned, so changes the caller makes show up in this
            // container; after Reset or a Load call, though, the slot holds a different object and
            // the old reference no longer belongs to it.
            return clus[channel];
        }

        public int NumClusters(int channel)
        {
            // Unlike ClusterSize, this checks for a null slot and reports 0 clusters for it.
            if (clus[channel] != null)
                return clus[channel].NumClusters;
            return 0;
        }

        public void Reset()
        {
            // A new array replaces the old one, so every channel's earlier clusters are dropped,
            // not cleared in place.
            clus = new Clusters[nChannels];
            for (int c = 0; c < nChannels; c++)
                clus[c] = new Clusters();
        }

        public int ClusterSize(int channel)
        {
            return clus[channel].ClusterSize;
        }

        public double[][][] ToArray()
        {
            // The outer index is the channel (0 to 63); what each inner array holds comes from
            // that channel's Clusters.ToArray.
            double[][][] retval = new double[nChannels][][];
            for (int c = 0; c < nChannels; c++)
                retval[c] = clus[c].ToArray();
            return retval;
        }

        public int[][] GetMapping()
        {
            int[][] retval = new int[nChannels][];
            for (int c = 0; c < nChannels; c++)
                retval[c] = clus[c].GetMapping();
            return retval;
        }

        public void ResetMapping()
        {
            for (int c = 0; c < nChannels; c++)
                clus[c].ResetMapping();
        }

        public ClustersAllChannels GetRelevantClusters_cpy(int minWins)
        {
            // The new container starts out with 64 empty Clusters from its constructor, and the
            // loop then puts in each slot whatever the matching channel returns for the same
            // minWins.
            ClustersAllChannels retval = new ClustersAllChannels();
            for (int c = 0; c < nChannels; c++)
                retval.clus[c] = clus[c].GetRelevantClusters_cpy(minWins);
            return retval;
        }

        public Clusters GetRelevantClusters_cpy(int channel, int minWins)
        {
            if (clus[channel] != null)
                return clus[channel].GetRelevantClusters_cpy(minWins);
            return null;
        }

        #region --== STORAGE ==--

        public void SaveToStream(StreamWriter sw)
        {
            // The leading spaces and the tag pair belong to the output text; each channel gets its
            // 0-based index so it can tag its own part.
            sw.WriteLine("            <clusters_all_channels>");
            for (int c = 0; c < nChannels; c++)
                clus[c].SaveToStream(sw, c);
            sw.WriteLine("            </clusters_all_channels>");
        }

        public void SaveToBinary(BinaryWriter bw)
        {
            if (bw == null)
                throw PDebug.Ex(this, "bw is null");

            // Writing begins at the start of the stream, so if the stream already holds data, the
            // start of it is written over.
            bw.BaseStream.Seek(0, SeekOrigin.Begin);
            for (int c = 0; c < nChannels; c++)
                clus[c].SaveToBinary(bw);
        }

        public void LoadFromBinary(BinaryReader br)
        {
            br.BaseStream.Seek(0, SeekOrigin.Begin);
            for (int c = 0; c < nChannels; c++)
                clus[c] = Clusters.LoadFromBinary(br);
        }

        public void SaveToCSV(StreamWriter sw)
        {
            if (sw == null)
                throw PDebug.Ex(this, "sw is null");

            sw.BaseStream.Seek(0, SeekOrigin.Begin);
            int channelNumber = 0;
            for (int c = 0; c < nChannels; c++)
            {
                sw.WriteLine();
                // Channel headers are 1-based: c = 0 writes "CHANNEL,1" and c = 63 writes
                // "CHANNEL,64".
                channelNumber = c + 1;
                sw.WriteLine("CHANNEL," + channelNumber);
                clus[c].SaveToCSV(sw);
            }
        }

        public void LoadFromCSV(StreamReader sr)
        {
            sr.BaseStream.Seek(0, SeekOrigin.Begin);

            for (int c = 0; c < nChannels; c++)
            {
                // These two reads skip the blank line and the "CHANNEL,n" header that SaveToCSV
                // writes before each channel, so the channel number in the file is not checked.
                sr.ReadLine();
                sr.ReadLine();
                clus[c] = Clusters.LoadFromCSV(sr);
            }
        }
        #endregion
    }
}
