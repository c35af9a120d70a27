/*
 * Pairs one block of spike data with the cluster centres sorted from it, holding its own copies of
 * both. It exposes the block's session start and storage prefix for naming saved output. Text
 * output is handed wholly to the spike data, and the cluster centres are never written by it.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    public class TypeSortedSpikeData : ICloneable, ITypeSaveSpikeData
    {
        private readonly TypeSpikeData spikeData;
        private readonly TypeClusterMeans clusterMeans;

        /// <summary>
        /// Either argument may be null and is then stored as null; otherwise each is copied through
        /// its type's copy constructor rather than shared with the caller.
        /// </summary>
        public TypeSortedSpikeData(TypeSpikeData spikeData, TypeClusterMeans clusterMeans)
        {
            this.spikeData = spikeData == null ? null : new TypeSpikeData(spikeData);
            this.clusterMeans = clusterMeans == null ? null : new TypeClusterMeans(clusterMeans);
        }

        #region ICloneable Members
        public object Clone()
        {
            // Going through the constructor means both parts are copied again by their copy
            // constructors.
            TypeSortedSpikeData cln = new TypeSortedSpikeData(spikeData, clusterMeans);
            return cln;
        }
        #endregion

        #region IFileNamePrefix Members

        /// <summary>
        /// The date and time at which the session began, retrieved from the spike data.
        /// </summary>
        public DateTime SessionStartTime
        {
            // Needs spike data: with null spike data this property and FileNamePrefix throw
            // NullReferenceException.
            get { return spikeData.BlockInfo.SessionStartTime; }
        }

        /// <summary>
        /// The file name prefix is the desired folder and file location.
        /// </summary>
        public string FileNamePrefix
        {
            get { return spikeData.BlockInfo.StorageNamePrefix; }
        }

        #endregion

        #region IDataForAsciiSave Members
        public TypeSpikeData SpikeData
        {
            get { return spikeData; }
        }

        public TypeClusterMeans ClusterMeans
        {
            get { return clusterMeans; }
        }

        public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile, bool timeStampsOnly, int downSampleRate)
        {
            // Without spike data nothing is written and no exception is raised.
            if (spikeData != null)
            {
                spikeData.SaveAsciiToStream(stream, firstBlockInTheFile, timeStampsOnly, downSampleRate);
            }
        }

        #endregion
    }
}
