/*
 * Declares how spike data writes itself as ASCII text to an open file stream, ordered by cluster.
 * Besides the first-block flag, the write method takes a switch that limits output to timestamps
 * only and a downsample rate that the caller reads from settings. It also requires read-only
 * session start time and file-name prefix, but has no string-returning form.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Interface for types that save ascii file data for Spike Data.
    /// P1.14.6
    /// </summary>
    internal interface ITypeSaveSpikeData
    {
        #region ITypeSaveAsciiData Members

        /// <summary>
        /// Rule to write the ascii valued data, ordered by cluster, to a stream.
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <param name="firstBlockInTheFile">Whether this is the first block in a file being saved.</param>
        /// <param name="timeStampsOnly">Whether to write out just timestamps(reduced file size).</param>
        /// <param name="downSampleRate">The downsample rate, read from the settings.</param>
        void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile, bool timeStampsOnly, int downSampleRate);


        /// <summary>
        /// The session start time
        /// </summary>
        System.DateTime SessionStartTime
        {
            // Getter only; implementers supply the value and the interface never sets it.
            get;
        }

        /// <summary>
        /// The filename prefix.
        /// </summary>
        string FileNamePrefix
        {
            // Read-only as well, matching the same member in ITypeSaveAsciiData.
            get;
        }
        #endregion
    }
}
