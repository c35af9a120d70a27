/*
 * Holds the settings for the FPD measure computation (channel, trace length, splitter position,
 * compute window, two compute-method names and eight cursor positions) and carries them to and
 * from the protocol file. SaveToStream writes a node_settings block, and ReadFromXml reads the
 * same element names back by tracking which element is open when a text node arrives. Clone copies
 * the fields that are persisted. Runtime-only state (FPD data, phase markers, the active-channel
 * reference copy and the change flags) is kept alongside but is never written to XML.
 */
using System;
using System.IO;
using System.Xml;


namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Settings data that is saved to protocol.
    /// </summary>
    public class ComputeFPDMeasuresSettings : BaseNodeSettings
    {
        /// <summary>
        /// Sizes the cursor-position array. ReadFromXml stops parsing cursor values after this
        /// many, so extra values in a file are ignored.
        /// </summary>
        private const int numThresholds = 8;
        private int channel;
        private PhaseMarkers phaseMarkers;
        private bool newMarker;

        /// <summary>
        /// Holds a copy of our active channels so we can detect a change.
        /// </summary>
        private bool[] activeChannels_ref;

        /// <summary>
        /// Created with 64 in the constructor. It is neither written by SaveToStream nor copied by
        /// Clone, so a clone starts with a fresh instance.
        /// </summary>
        private FPDData fpd;
        private int traceDuration_ms = 500;
        /// <summary>
        /// Starts true, so a new settings object reports a channel change until a caller clears it
        /// through the property.
        /// </summary>
        private bool activeChannelsChanged = true;
        private int splitterPosition = 345;
        private double computeForValue_mins = 1.0;
        private string firstPeakComputeMethod = "Maximum";
        private string brcFpdComputeMethod = "Bazett";
        
        /// <summary>
        /// Tick value of cursor position during channel changes
        /// </summary>
        private double[] cursorPosition_ms = new double[numThresholds];

        /// <summary>
        /// Fills all eight cursor positions with 2.0 ms and marks all 64 active-channel reference
        /// flags true, so a file that omits cursorPosition_ms leaves these defaults in place.
        /// </summary>
        public ComputeFPDMeasuresSettings()
        {
            this.fpd = new FPDData(64);

            //Cursor Position
            for (int i = 0; i < this.cursorPosition_ms.Length; i++)
            {
                this.cursorPosition_ms[i] = 2.0;
            }


            this.activeChannels_ref = new bool[64];
            for (uint i = 0; i < this.activeChannels_ref.Length; i++)
            {
                this.activeChannels_ref[i] = true;
            }
        }



        /// <summary>
        /// Builds a new instance through the constructor, then copies the persisted fields. FPD
        /// data, active channels, phase markers, NewMarker and ActiveChannelsChanged keep the
        /// constructor defaults. The cursor array is cloned, and because it holds doubles, edits to
        /// the copy's elements do not reach this object.
        /// </summary>
        public override object Clone()
        {
            ComputeFPDMeasuresSettings o = new ComputeFPDMeasuresSettings();
            o.channel = this.channel;
            o.traceDuration_ms = this.traceDuration_ms;
            o.splitterPosition = this.splitterPosition;
            o.computeForValue_mins = this.computeForValue_mins;
            o.firstPeakComputeMethod = this.firstPeakComputeMethod;
            o.brcFpdComputeMethod = this.brcFpdComputeMethod;
            o.cursorPosition_ms = (double[])this.cursorPosition_ms.Clone();
            return o;
        }

        public bool ActiveChannelsChanged
        {
            get { return this.activeChannelsChanged; }
            set { this.activeChannelsChanged = value; }
        }

        /// <summary>
        /// The setter stores the caller's array reference. ReadFromXml later writes into that same
        /// array, and the number of values it reads is bounded by the array's length.
        /// </summary>
        public double[] CursorPosition_ms
        {
            get { return this.cursorPosition_ms; }
            set { this.cursorPosition_ms = value; }
        }
       
        /// <summary>
        ///  Specifies for the first % of mintues when compute measures caluculates.
        /// </summary>
        public double ComputeForValue_mins
        {
            get { return this.computeForValue_mins; }
            set { this.computeForValue_mins = value; }
        }

        /// <summary>
        /// Specifies what is the computing method for the rate corrected FPD
        /// </summary>
        public string BrcFpdComputeMethod
        {
            get { return this.brcFpdComputeMethod; }
            set { this.brcFpdComputeMethod = value; }
        }

         /// <summary>
        /// Specifies what is the computing method for the first peak time
        /// </summary>
        public string FirstPeakComputeMethod
        {
            get { return this.firstPeakComputeMethod; }
            set { this.firstPeakComputeMethod = value; }
        }
        /// <summary>
        /// Obtain and set the FPD data.
        /// </summary>
        public FPDData FPD
        {
            get { return this.fpd; }
            set {  this.fpd = value; }
        }
        
        /// <summary>
        /// Retrieve and set the splitter poisition.
        /// </summary>
        public int SplitterPosition
        {
            get { return this.splitterPosition; }
            set {  this.splitterPosition = value; }
        }

        /// <summary>
        /// List of active channels so we can detect a change as opposed to just reloading
        /// from file.
        /// </summary>
        public bool[] ActiveChannels_ref
        {
            get { return this.activeChannels_ref; }
            set { this.activeChannels_ref = value; }
        }

        public bool NewMarker
        {
            get { return this.newMarker; }
            set { this.newMarker = value; }
        }
        public PhaseMarkers PhaseMarkersList
        {
            get { return this.phaseMarkers; }
            set { this.phaseMarkers = value; }
        }

        public int Channel
        {
            get { return this.channel; }
            set { this.channel = value; }
        }

        public int TraceDuration_ms
        {
            get { return this.traceDuration_ms; }
            set { this.traceDuration_ms = value; }
        }

        /// <summary>
        /// Read from protocol file.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            //Settings
            bool gotStartingChannel = false;
            bool gotTraceDuration = false;
            bool gotSplitterPosition = false;
            //Time period in mintues in which compute for value caluculates.
            bool gotComputeForValue = false;
            bool gotFirstPeakMethod = false;
            bool gotBrcFpdMethod = false;
      
            bool gotCursorPosition = false;



            // Each flag is true only between the start and end tag of its element, so a text node
            // is assigned to whichever field is open. Reading stops at the end of node_settings or
            // at the end of the reader.
            while (tr.Read())
            {
                // Whitespace, comments and other node types fall through untouched.
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "channel")
                            gotStartingChannel = true;
                        else if (tr.Name == "trace_duration_ms")
                            gotTraceDuration = true;
                        else if (tr.Name == "splitterPosition")
                            gotSplitterPosition = true;
                        else if (tr.Name == "computeForValue")
                            gotComputeForValue = true;
                        else if (tr.Name == "firstPeakIndex")
                            gotFirstPeakMethod = true;
                        else if (tr.Name == "brcFpdIndex")
                            gotBrcFpdMethod = true;
                        else if (tr.Name == "cursorPosition_ms")
                            gotCursorPosition = true;
                    }



                    // Clearing the flag on the end tag stops later text from being applied to a
                    // closed element. The node_settings end tag breaks out, leaving the reader
                    // just past this node's block for the caller.
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "channel")
                            gotStartingChannel = false;
                        else if (tr.Name == "trace_duration_ms")
                            gotTraceDuration = false;
                        else if (tr.Name == "splitterPosition")
                            gotSplitterPosition = false;
                        else if (tr.Name == "computeForValue")
                            gotComputeForValue = false;
                        else if (tr.Name == "firstPeakIndex")
                            gotFirstPeakMethod = false;
                        else if (tr.Name == "brcFpdIndex")
                            gotBrcFpdMethod = false;
                        else if (tr.Name == "cursorPosition_ms")
                            gotCursorPosition = false;
                        else if (tr.Name == "node_settings")
                            break;
                    }
                    // The numeric conversions throw FormatException on non-numeric text. The
                    // exception leaves ReadFromXml with the fields read so far already set.
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (gotStartingChannel)
                            this.Channel = System.Convert.ToInt32(tr.Value);
                        if (gotTraceDuration)
                            this.TraceDuration_ms = System.Convert.ToInt32(tr.Value);
                        if (gotSplitterPosition)
                            this.SplitterPosition = System.Convert.ToInt32(tr.Value);
                        if (gotComputeForValue)
                            this.ComputeForValue_mins = System.Convert.ToDouble(tr.Value);
                        if (gotFirstPeakMethod)
                            this.FirstPeakComputeMethod = tr.Value;
                        if(gotBrcFpdMethod)
                            this.BrcFpdComputeMethod = tr.Value;
                        if (gotCursorPosition)
                        {
                            // The writer leaves a trailing space, so "2 2 2 2 2 2 2 2 " splits
                            // into nine parts, the last one empty. The loop stops at eight and
                            // never converts the empty part. If fewer values are given, the
                            // remaining slots keep their current values.
                            string doubles = tr.Value;
                            string[] dblValues = doubles.Split(' ');
                            for (int i = 0; i < dblValues.Length && i < this.cursorPosition_ms.Length; i++)
                            {
                                this.cursorPosition_ms[i] = System.Convert.ToDouble(dblValues[i]);
                            }
                        }
                    }
                }
            }
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine("                <channel>" + this.Channel + "</channel>");
            sw.WriteLine("                <trace_duration_ms>" + this.TraceDuration_ms + "</trace_duration_ms>");
            sw.WriteLine("                <splitterPosition>" + this.splitterPosition + "</splitterPosition>");
            sw.WriteLine("                <computeForValue>" + this.computeForValue_mins + "</computeForValue>");
            sw.WriteLine("                <firstPeakIndex>" + this.firstPeakComputeMethod + "</firstPeakIndex>");
            sw.WriteLine("                <brcFpdIndex>" + this.brcFpdComputeMethod + "</brcFpdIndex>");

   
            
            //Write out cursor posisiton 
            sw.Write("                <cursorPosition_ms>");
            // Each value is followed by a space, which produces the trailing empty part that the
            // reader's length bound skips.
            for (int i = 0; i < this.cursorPosition_ms.Length; i++)
            {
                sw.Write(this.cursorPosition_ms[i].ToString() + " ");
            }
            sw.WriteLine("</cursorPosition_ms>");

            sw.WriteLine("            </node_settings>");
        }

    
    }
}
