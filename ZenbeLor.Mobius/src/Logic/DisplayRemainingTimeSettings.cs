using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// a class to hold remaining time information
    /// </summary>
    public class DisplayRemainingTimeSettings : BaseNodeSettings
    {
        #region "Constructors"
        /// <summary>
        /// Constructor
        /// </summary>
        public DisplayRemainingTimeSettings()
            : base()
        {
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// Trace number to display the remaining time for
        /// </summary>
        public int TraceNumber
        {
            get;
            set;
        }
        /// <summary>
        /// Number of analog acquisition samples remaining
        /// </summary>
        public long AcqNumRemainingPoints
        {
            get;
            set;
        }
        /// <summary>
        /// Time remaining in milliseconds
        /// </summary>
        public double RemainingTime_ms
        {
            get;
            set;
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Creates a duplicate
        /// </summary>
        /// <returns>Copy</returns>
        public override object Clone()
        {
            return MemberwiseClone();
        }
        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="sw"></param>
        public override void SaveToStream(StreamWriter sw)
        {
        }
        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="tr"></param>
        public override void ReadFromXml(XmlTextReader tr)
        {
        }
        #endregion
    }
}
