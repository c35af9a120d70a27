using System;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

namespace ZenbeLor.Mobius.Logic.Tools
{
    /// <summary>
    /// These functions wrap current NI API functions that sometimes throw exceptions because
    /// they are being used in a way they are not tolerant of... or something.
    /// 
    /// We check the values before the original NI calls and report to debug when they are invalid.
    /// 
    /// </summary>
    public class NationalIntrumentsAids
    {
        private const string TAG = "NationalIntrumentsAids";

        ///<summary>
        /// Check limits before the NI.UI range set call and report failure to debug stream.
        /// 
        /// There are various combinations of min and max values that can cause
        /// NI.UI.Range to throw exceptions when we try to set our graph limits.
        /// </summary>
        ///<returns>true if the range was set</returns>
        public static bool SafeSetXRange(ScatterGraph graph, double min, double max)
        {
            if (Double.IsNaN(min) || Double.IsNaN(max)
                || Double.IsInfinity(min) || Double.IsInfinity(max)
                || min >= max)
            {
                PDebug.Tag(TAG, "Invalid range limits: xmin: " + min + ", xmax: " + max);
                return false;
            }
            graph.XAxes[0].Range = new NationalInstruments.UI.Range(min, max);
            return true;
        }

        ///<summary>
        /// Check limits before the NI.UI range set call and report failure to debug stream.
        /// 
        /// There are various combinations of min and max values that can cause
        /// NI.UI.Range to throw exceptions when we try to set our graph limits.
        /// </summary>
        ///<returns>true if the range was set</returns>
        public static bool SafeSetYRange(ScatterGraph graph, double min, double max)
        {
            if (Double.IsNaN(min) || Double.IsNaN(max)
                || Double.IsInfinity(min) || Double.IsInfinity(max)
                || min >= max)
            {
                PDebug.Tag(TAG, "Invalid range limits: ymin: " + min + ", ymax: " + max);
                return false;
            }
            graph.YAxes[0].Range = new NationalInstruments.UI.Range(min, max);
            return true;
        }
    }
}
