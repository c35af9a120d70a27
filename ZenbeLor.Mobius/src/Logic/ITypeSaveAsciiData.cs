/*
 * Declares what a data type must provide to be written out as ASCII text: a method that writes
 * itself straight to an open file stream, a method that returns the same data as a string, and
 * read-only session start time and file-name prefix. Both output methods take a flag telling
 * whether this block is the first one in the file, so an implementer can write the first block
 * differently.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Interface for types that save ascii file data.
    /// </summary>
    public interface ITypeSaveAsciiData
    {
        #region ITypeSaveAsciiData Members

        /// <summary>
        /// Rule to write the ascii valued data to a stream.
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <param name="firstBlockInTheFile">Whether this is the first block in a file being saved.</param>
        void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile);

        /// <summary>
        /// The session start time
        /// </summary>
        System.DateTime SessionStartTime
        {
            // Only a getter is required, so the interface itself never changes this value.
            get;
        }

        /// <summary>
        /// The filename prefix.
        /// </summary>
        string FileNamePrefix
        {
            // Read-only like SessionStartTime; the implementer alone decides its value.
            get;
        }

        /// <summary>
        ///  Rule to get valued data as a string.
        /// </summary>
        /// <param name="firstBlockInTheFile">Wether this is the first block being saved.</param>
        /// <returns>A string.</returns>
        string GetDataAsString(bool firstBlockInTheFile);

        #endregion
    }
}
