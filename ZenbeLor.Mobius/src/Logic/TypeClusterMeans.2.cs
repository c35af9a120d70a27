using System;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Represents the results of a K-Means analysis of raw data over several channels:
	/// <ul>
	///		<li>a jagged array of centroid matrices 
	///		<br><b>[channel][cluster#][memberIdx] --&gt; double</b></br>
	///		<br />Each memberIdx that has a value is the ID of a cluster member type.</li>
	///		
	///		<li>a jagged array of cluster member types, indexed by: </li> 
	///		<br><b>[channel][memberIdx] --&gt; int</b></br>
	/// </ul>
	/// All int values are meant to be used to index <see cref="Sample.MultiplexerMemberType" />.
	/// </summary>
	public class TypeClusterMeans {
		private readonly double[][][] centroids = null;
		private readonly int[][] clusterMapping = null;

		/// <summary>
		/// Create ClusterMapping.
		/// </summary>
		/// <param name="centroids">The centroids for a type-based k-means operation.</param>
		public TypeClusterMeans(double[][][] centroids)
		{
			this.centroids = (centroids == null) ? null : (double[][][]) centroids.Clone();
			this.clusterMapping = null;
		}

		/// <summary>
		/// Create ClusterMapping.
		/// </summary>
		/// <param name="centroids">The centroids for a type-based k-means operation.</param>
		/// <param name="clusterMapping">The map of sweep types to clusters for a type-based k-means operation.</param>
		public TypeClusterMeans(double[][][] centroids, int[][] clusterMapping) {
			this.centroids = (centroids == null) ? null : (double[][][]) centroids.Clone();
			this.clusterMapping = (clusterMapping == null) ? null : (int[][]) clusterMapping.Clone();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="tcm">Multi-dimensional array to construct from.</param>
		public TypeClusterMeans(TypeClusterMeans tcm) {
			this.centroids = (tcm.centroids == null) ? null : (double[][][]) tcm.centroids.Clone();
			this.clusterMapping = (tcm.clusterMapping == null) ? null : (int[][]) tcm.clusterMapping.Clone();
		}
		#region Properties
		/// <summary>
		/// Jagged int array of Mutliplexer.TypeMatrix id values [channel][memberIdx] := int
		/// <br />Each memberIdx that has a value is the ID of a cluster member type.
		/// </summary>
		public int[][] ClusterMapping {
			get { return clusterMapping; }
		}
		#endregion
		/// <summary>
		/// Get the centroid vector for a given channel centroid matrix.  The centroid vector
		/// represents a 'cluster' (point in a multi-dimensional space).
		/// </summary>
		/// <param name="channel">Channel to retrieve centroids for.</param>
		/// <param name="k">Index of centroid matrix for <b>channel</b>.</param>
		/// <returns>An array of double with a vector per analog input, representing a 'cluster'.</returns>
		public double[] GetCentroid(int channel, int k) {
			if (this.centroids == null) return null;
			if ((this.centroids[channel] == null) || (this.centroids[channel].Length == 0)) return null;
			return this.centroids[channel][k];
		}

		/// <summary>
		/// Get the centroid matrix for a given channel.  The centroid matrix
		/// represents a list of clusters (points in a multi-dimensional space).
		/// </summary>
		/// <param name="channel">Channel to retrieve centroids for.</param>
		public double[][] GetCentroidsMatrix(int channel) {
			if (this.centroids == null) return null;
			return this.centroids[channel];
		}

		/// <summary>
		/// Return the number of clusters for a given channel.  This is implemented
		/// in a different way than the original implementation in getNumClusters(k,channel).
		/// Instead of returning the number of Member IDs passed to the function, you should
		/// search for the number of type matrix IDs which is equivalent to the number of
		/// non-null centroid vectors in the centroid matrix.
		/// </summary>
		/// <param name="channel">Zero-based Design Channel Index.</param>
		/// <returns>Number of clusters for the given channel.</returns>
		public int NumClusters(int channel) {
			if ((this.centroids == null) || (this.centroids[channel] == null)) return 1;
			for(int c = 0; c < this.centroids[channel].Length; c++) {
				if (this.GetCentroid(channel, c) == null) {
					if (c >= 1) return c; else return 1;
				}
			}
			return this.centroids[channel].Length;
		}
	}
}
