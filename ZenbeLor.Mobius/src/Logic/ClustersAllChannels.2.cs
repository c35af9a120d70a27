/*
 * Holds the clusters for a fixed set of 64 channels, one Clusters object per channel, and fans
 * each call out to every channel in index order 0 to 63. The per-channel objects do the actual
 * work; this class adds the channel loop and the framing around it for the text, binary and CSV
 * formats. Save and load must walk the channels in the same order, because no channel number is
 * read back from binary or CSV.
 */
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.MathLibrary;
using ZenbeLor.Mobius.Common;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    public class ClustersAllChannels
    {
        /// <summary>
        /// Reset fills every slot, so a slot is null only if a load or a filtered copy put null
        /// there.
        /// </summary>
        private Clusters[] clus;  // array of classes. 1 class per channel. Each class contains multiple clusters
        private const int nChannels = 64;

        public ClustersAllChannels()
        {
            this.Reset();
        }

        /// <summary>
        /// Returns the live per-channel object, not a copy, so callers' changes alter this
        /// instance. A channel outside 0 to 63 throws IndexOutOfRangeException.
        /// </summary>
        public Clusters GetClusters_ref(int channel)
        {
            return this.clus[channel];
        }

        /// <summary>
        /// Gives 0 for a null slot instead of throwing.
        /// </summary>
        public int NumClusters(int channel)
        {
            if (this.clus[channel] != null)
            {
                return this.clus[channel].NumClusters;
            }
            else
            {
                return 0;
            }
        }

        public void Reset()
        {
            // Replaces the whole array, so references taken earlier through GetClusters_ref stop
            // being part of this instance.
            this.clus = new Clusters[nChannels];

            for (int i = 0; i < nChannels; i++)
            {
                this.clus[i] = new Clusters();
            }

            return;
        }

        public int ClusterSize(int channel)
        {
            return this.clus[channel].ClusterSize;
        }

        public double[][][] ToArray()
        {
            double[][][] dub = new double[nChannels][][];

            for (int i = 0; i < nChannels; i++)
            {
                dub[i] = this.clus[i].ToArray();
            }

            return dub;
        }

        public int[][] GetMapping()
        {
            int[][] iMap = new int[nChannels][];

            for (int i = 0; i < nChannels; i++)
            {
                iMap[i] = this.clus[i].GetMapping();
            }

            return iMap;
        }

        public void ResetMapping()
        {
            for (int i = 0; i < nChannels; i++)
            {
                this.clus[i].ResetMapping();
            }
        }

        /// <summary>
        /// The new instance starts with 64 fresh Clusters from its constructor, and the loop then
        /// overwrites each slot with the filtered copy for that channel.
        /// </summary>
        public ClustersAllChannels GetRelevantClusters_cpy(int minWins)
        {
            ClustersAllChannels rval = new ClustersAllChannels();

            for (int i = 0; i < nChannels; i++)
            {
                rval.clus[i] = this.clus[i].GetRelevantClusters_cpy(minWins);
            }

            return rval;
        }

        public Clusters GetRelevantClusters_cpy(int channel, int minWins)
        {
            if (this.clus[channel] != null)
            {
                return this.clus[channel].GetRelevantClusters_cpy(minWins);
            }
            else
            {
                return null;
            }
        }

        public void SaveToStream(StreamWriter sw)
        {
            // The 12-space indent and wrapping element let this block nest inside a larger text
            // document. Each channel is given its index so it can tag its own block.
            sw.WriteLine("            <clusters_all_channels>");


            for (int i = 0; i < nChannels; i++)
            {
                this.clus[i].SaveToStream(sw, i);
            }


            sw.WriteLine("            </clusters_all_channels>");

            return;
        }

        public void SaveToBinary(BinaryWriter bw)
        {
            if (bw == null)
            {
                throw PDebug.Ex(this, "bw is null");
            }

            // Seeks to the start of the stream, so the data always begins at offset 0 whatever the
            // writer had already written.
            bw.BaseStream.Seek(0, SeekOrigin.Begin);
            
            for (int i = 0; i < nChannels; i++)
            {
                this.clus[i].SaveToBinary(bw);
            }
            return;
        }

        public void LoadFromBinary(BinaryReader br)
        {
            // Reads from offset 0, matching SaveToBinary.
            br.BaseStream.Seek(0, SeekOrigin.Begin);

            for (int i = 0; i < nChannels; i++)
            {
                this.clus[i] = Clusters.LoadFromBinary(br);
            }

            return;
        }

        public void SaveToCSV(StreamWriter sw)
        {
            if (sw == null)
            {
                throw PDebug.Ex(this, "sw is null");
            }

            sw.BaseStream.Seek(0, SeekOrigin.Begin);

            int ich = 0;

            for (int i = 0; i < nChannels; i++)
            {
                // Each channel block is a blank line, a "CHANNEL,n" line with n one-based (channel
                // 0 is written as 1), then that channel's data. LoadFromCSV skips exactly these
                // two lines.
                sw.WriteLine();

                ich = i + 1;

                sw.WriteLine("CHANNEL," + ich);
                
                this.clus[i].SaveToCSV(sw);
            }

            return;
        }

        public void LoadFromCSV(StreamReader sr)
        {
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            sr.DiscardBufferedData();

            for (int i = 0; i < nChannels; i++)
            {
                // These two reads must stay in step with the two header lines SaveToCSV writes per
                // channel. The channel number is discarded, not checked.
                sr.ReadLine();  // blank line
                sr.ReadLine();  // line that says "CHANNEL,1" etc

                this.clus[i] = Clusters.LoadFromCSV(sr);
            }

            return;
        }
    }
}
