using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Maintains a list of phase markers - similar to a spreadsheet for the phases
    /// </summary>
    public class PhaseMarkers : ICloneable
    {
        IList<PhaseMarker> phaseMarkerList;

        #region "Construction"
        /// <summary>
        /// Constructor
        /// </summary>
        public PhaseMarkers()
        {
            this.phaseMarkerList = new List<PhaseMarker>();
        }
        /// <summary>
        /// Constructor starting the list with a single marker
        /// </summary>
        /// <param name="marker"></param>
        public PhaseMarkers(PhaseMarker marker)
        {
            this.phaseMarkerList = new List<PhaseMarker>();
            if (marker != null)
                this.phaseMarkerList.Add(marker);
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Clones the list - and their individual markers.
        /// </summary>
        /// <returns></returns>
        public Object Clone()
        {
            PhaseMarkers phaseMarkerClone = new PhaseMarkers();

            foreach (PhaseMarker marker in phaseMarkerList)
            {
                phaseMarkerClone.phaseMarkerList.Add((PhaseMarker)marker.Clone());
            }
            return phaseMarkerClone;
        }
        /// <summary>
        /// Remove all markers.
        /// </summary>
        public void DeleteAllMarkers()
        {
            if (phaseMarkerList.Count < 1)
                return;

            int len = phaseMarkerList.Count;

            for (int i = 0; i < len; i++)
            {
                DeleteLastMarker();
            }
        }
        /// <summary>
        /// remove the last marker in the list.
        /// </summary>
        public void DeleteLastMarker()
        {
            if (phaseMarkerList.Count <= 0)
                return;

            phaseMarkerList.Remove(phaseMarkerList[phaseMarkerList.Count - 1]);
        }
        /// <summary>
        /// returns true if the marker is the last in the list, else inserts the marker in the right order by inferring time from block number - assumes increasing order.
        /// </summary>
        /// <param name="marker">the marker to add</param>
        /// <returns>true if it was appended to the list; false otherwise.</returns>
        public bool Insert(PhaseMarker marker)
        {
            if ((phaseMarkerList.Count == 0) || (phaseMarkerList.Count >= 1 && marker.TimeStamp_secs > phaseMarkerList[phaseMarkerList.Count - 1].TimeStamp_secs))
            {
                Append(marker);
                return true;
            }

            for (int i = 0; i < phaseMarkerList.Count; i++)
            {
                if (marker.BlockNumber < phaseMarkerList[i].BlockNumber)
                {
                    phaseMarkerList.Insert(i, marker);
                    return false;
                }
            }
            Append(marker);
            return true;
        }

        /// <summary>
        /// Simple append to the end of the list.
        /// </summary>
        /// <param name="marker"></param>
        public void Append(PhaseMarker marker)
        {
            phaseMarkerList.Add(marker);
        }
        /// <summary>
        /// updates the time on the last marker in resoonse to the UI widget changing.
        /// </summary>
        /// <param name="time_secs">time in seconds.</param>
        /// <param name="blockNum">the last complete block number</param>
        /// <param name="traceNum">the trace that the data originated from.</param>
        public void MoveLastMarker(double time_secs, int blockNum, int traceNum)
        {
            if (phaseMarkerList.Count >= 1 && time_secs >= 0)
            {
                phaseMarkerList[phaseMarkerList.Count - 1].TimeStamp_secs = time_secs;
                phaseMarkerList[phaseMarkerList.Count - 1].BlockNumber = blockNum;
                phaseMarkerList[phaseMarkerList.Count - 1].TraceNumber = traceNum;
            }
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// Simple list of phase names
        /// </summary>
        public string[] PhaseNames
        {
            get
            {
                string[] names = new string[phaseMarkerList.Count];

                for (int i = 0; i < phaseMarkerList.Count; i++)
                {
                    names[i] = phaseMarkerList[i].PhaseName;
                }

                return names;
            }
        }

        public int NumMarkers
        {
            get
            {
                return phaseMarkerList.Count;
            }
        }

        public IList<PhaseMarker> List
        {
            get
            {
                return phaseMarkerList;
            }
            set
            {
                phaseMarkerList = value;
            }
        }
        #endregion

        #region "Marker Class"
        /// <summary>
        /// One phase marker containing the information to have it displayed in a phase marker versus time plot.  Marker placement is dependent on the trace selected.
        /// </summary>
        public class PhaseMarker : ICloneable
        {
            // Element names of a phase marker in the workflow file.
            public const string phaseMarkerTag = "phase_marker";
            public const string timeStamp_secsTag = "timeStamp_secs";
            public const string blockNumberTag = "blockNumber";
            public const string traceNumberTag = "traceNumber";
            public const string phaseNameTag = "phaseName";
            public const string markerStateTag = "markerState";

            #region "Construction"
            public PhaseMarker(double timeStamp_secs, int blockNumber, int traceNumber, string phaseName)
            {
                this.timeStamp_secs = timeStamp_secs;
                this.blockNumber = blockNumber;
                this.traceNumber = traceNumber;
                this.phaseName = phaseName;
            }
            public PhaseMarker()
            {
            }
            #endregion

            #region "Methods"
            /// <summary>
            /// Clone the instance.
            /// </summary>
            /// <returns>a duplicate</returns>
            public Object Clone()
            {
                return new PhaseMarker(timeStamp_secs, blockNumber, traceNumber, phaseName);
            }
            #endregion

            #region "Properties"
            /// <summary>
            /// The trace number from which this marker originated.
            /// </summary>
            public int TraceNumber
            {
                get
                {
                    return traceNumber;
                }
                set
                {
                    traceNumber = value;
                }
            }
            /// <summary>
            /// the time stamp in seconds.
            /// </summary>
            public double TimeStamp_secs
            {
                get
                {
                    return timeStamp_secs;
                }
                set
                {
                    timeStamp_secs = value;
                }
            }
            /// <summary>
            /// the block number from which this marker was retrieved.
            /// </summary>
            public int BlockNumber
            {
                get
                {
                    return blockNumber;
                }
                set
                {
                    blockNumber = value;
                }
            }

            /// <summary>
            /// The phase name - to be supplied by the user - as a pneumonic
            /// </summary>
            public string PhaseName
            {
                get
                {
                    return phaseName;
                }
                set
                {
                    phaseName = value;
                }
            }
            /// <summary>
            /// timestamp in seconds
            /// </summary>
            double timeStamp_secs;
            /// <summary>
            /// last valid block in acqusition
            /// </summary>
            int blockNumber;
            /// <summary>
            /// trace number generating this marker.
            /// </summary>
            int traceNumber;
            /// <summary>
            /// The optional pneumonic to atticipate the time being marked.
            /// </summary>
            string phaseName;
            #endregion

            #region "Save Helper"
            /// <summary>
            /// Saves marker to opened stream
            /// </summary>
            /// <param name="sw">open file stream for writing</param>
            public void SaveToStream(StreamWriter sw)
            {
                sw.WriteLine("                <phase_marker>");
                sw.WriteLine("                      <{0}>{1}</{0}>", "timeStamp_secs", timeStamp_secs);
                sw.WriteLine("                      <{0}>{1}</{0}>", "blockNumber", blockNumber);
                sw.WriteLine("                      <{0}>{1}</{0}>", "traceNumber", traceNumber);
                sw.WriteLine("                      <{0}>{1}</{0}>", "phaseName", Tools.StringAids.CleanXmlString(phaseName));
                sw.WriteLine("                </phase_marker>");
            }
            #endregion

        }
        #endregion

    }
}
