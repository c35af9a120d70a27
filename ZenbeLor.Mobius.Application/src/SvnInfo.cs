using System;

namespace ZenbeLor.Mobius.Application
{
    #region Revision Info

    /// <summary>
    /// Holds version and revision information for the solution, as set 
    /// by the build process.
    /// </summary>
    public class SvnInfo
    {
        #region Fields
        /// <summary>Name of the product.</summary>
        public static readonly string Name = "Mobius";
        /// <summary>Name of the copyright holder.</summary>
        public static readonly string CopyrightHolder = "ZenbeLor";
        /// <summary>Decimal version number.</summary>
        public static readonly string VersionNumber = "Win7 0.5.0";
        /// <summary>The Subversion specific revision number.</summary>
        public static readonly string Revision = "588";
        /// <summary>Whether any files were modified when the project was built.</summary>
        public static readonly string Modified = "Not modified";
        /// <summary>Date when the project was built.</summary>
        public static readonly string DateAndTime = "2016/02/16";
        /// <summary>Contains the range of revision used in the open copy.</summary>
        public static readonly string RevRange = "3040:3050";
        /// <summary>Contains if the copy was a mixed revisions copy.</summary>
        public static readonly string Mixed = "Mixed revision WC";
        /// <summary>Workng copy URL of the open copy.</summary>
        public static readonly string URL = "https://svn.example/project/svn";
        #endregion
    }
    #endregion
}
