using ZenbeLor.Mobius.AcquireMed64Data;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Stores boolean values indicating whether the FPD node
    /// should save the results of the analysis to disk.
    /// </summary>
    /// <remarks>
    /// Multi-item data structures don't need to be passed by reference since the default behavior
    /// is to pass by value. 
    /// If we don't want a copy of the structure, then we pass by reference.
    /// </remarks>
    public struct FPDStorageFileTypes
    {
        public bool BeatAve;
        public bool FirstPeakAve;
        public bool FPDAve;
        public bool CFPDAve;
    }
}
