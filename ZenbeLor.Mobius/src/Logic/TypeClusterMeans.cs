/*
 * Holds cluster centroids per channel, indexed as centroids[channel][cluster] to give one centroid
 * vector, plus an optional cluster mapping passed through as given. The constructors clone only
 * the outer array, so the inner channel and centroid arrays stay shared with the source.
 */
namespace ZenbeLor.Mobius.Logic
{
    public class TypeClusterMeans
    {
        readonly double[][][] centroids;
        private readonly int[][] clusterMapping;

        public TypeClusterMeans(double[][][] centroids)
        {
            this.centroids = centroids == null ? null : (double[][][])centroids.Clone();
            clusterMapping = null;
        }

        public TypeClusterMeans(double[][][] centroids, int[][] clusterMapping)
        {
            this.centroids = centroids == null ? null : (double[][][])centroids.Clone();
            this.clusterMapping = clusterMapping == null ? null : (int[][])clusterMapping.Clone();
        }

        public TypeClusterMeans(TypeClusterMeans tcm)
        {
            centroids = tcm.centroids == null ? null : (double[][][])tcm.centroids.Clone();
            clusterMapping = tcm.clusterMapping == null ? null : (int[][])tcm.clusterMapping.Clone();
        }

        public int[][] ClusterMapping { get { return clusterMapping; } }

        /// <summary>
        /// Returns null when there are no centroids or the channel has none or an empty array; an
        /// out-of-range channel or k throws IndexOutOfRangeException.
        /// </summary>
        public double[] GetCentroid(int channel, int k)
        {
            if (centroids == null) { return null; }
            if (centroids[channel] == null || centroids[channel].Length == 0) { return null; }
            return centroids[channel][k];
        }

        public double[][] GetCentroidsMatrix(int channel)
        {
            if (centroids == null) { return null; }
            return centroids[channel];
        }

        /// <summary>
        /// Counts up to the first null centroid: if slot 3 is the first null one the result is 3,
        /// and a first null in slot 0 gives 1. No centroids at all gives 1, an empty
        /// channel array gives 0, and with no nulls the full length is returned.
        /// </summary>
        public int NumClusters(int channel)
        {
            if (centroids == null || centroids[channel] == null) { return 1; }
            for (int c = 0; c < centroids[channel].Length; c++)
            {
                if (GetCentroid(channel, c) == null)
                {
                    if (c >= 1) { return c; }
                    return 1;
                }
            }
            return centroids[channel].Length;
        }

    }
}
