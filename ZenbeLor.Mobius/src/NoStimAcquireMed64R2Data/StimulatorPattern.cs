/*
 * Describes one stimulator's waveform as a WaveParams segment list with a repetition count, plus
 * enable, target-channel and amplitude auto-increment settings. Edits set a dirty flag, and the
 * DAQ-voltage waveform is rebuilt lazily the next time Length or a waveform property is read. The
 * conversion divides microamps by 200, multiplies by 10 when the pattern is variable, and clamps
 * the result to ±10 V. The incremented-waveform methods work on a clone of WaveParams and leave
 * this pattern unchanged. SaveToStream and ReadFromXml round-trip the settings and segments as a
 * stimulator XML element.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools;


namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
	/// <summary>
	/// Summary description for StimulatorPattern.
	/// </summary>
	public class StimulatorPattern : ICloneable
	{
        #region constants
        private const int defaultRepetitions = 1;
        #endregion

        #region fields
        private WaveParams waveParams;
        private double[] daqWaveform_V;
        private bool enabled;
        /// <summary>
        /// Set by every edit that could change the waveform. Cleared only by
        /// UpdateContinuousWaveform, so daqWaveform_V is valid only while this is false.
        /// </summary>
        private bool dirty = false;    //!< if true, further testing needs to be done
        private double amplitudeIncrement_uA;
        private bool autoIncrementOn;
        private int targetChannel;
        /// <summary>
        /// Readonly, so it is fixed by the constructor; the initializer value is always overwritten
        /// there. It decides the extra factor of 10 in the uA-to-volt conversion.
        /// </summary>
        private readonly bool variable = true;
        #endregion

        #region constructors
        /// <summary>
        /// Constructs a new StimulatorPattern object
        /// </summary>
        public StimulatorPattern(bool variable)
        {
            this.variable = variable;
            // ReadFromXml builds WaveParams with the same arguments, so a reread pattern starts
            // from the same base before its segments are appended.
            waveParams = new WaveParams(defaultRepetitions, 400000.0/20.0);
            dirty = true;
        }
        #endregion

        #region ICloneable Members
        public object Clone ()
        {
            StimulatorPattern newSP = new StimulatorPattern(this.variable);
            newSP.waveParams = (WaveParams)waveParams.Clone();
            newSP.daqWaveform_V = daqWaveform_V != null ? (double[])daqWaveform_V.Clone() : null;
            newSP.enabled = enabled;
            newSP.dirty = dirty;
            newSP.amplitudeIncrement_uA = amplitudeIncrement_uA;
            newSP.autoIncrementOn = autoIncrementOn;
            newSP.targetChannel = targetChannel;
            return newSP;
        }

        /// <summary>
        /// The cached DAQ waveform depends on variable, so the copy is marked dirty when its
        /// variability differs and is recomputed on first use.
        /// </summary>
        public object Clone(bool variableStim)
        {
            StimulatorPattern newSP = new StimulatorPattern(variableStim);
            newSP.waveParams = (WaveParams)waveParams.Clone();
            newSP.daqWaveform_V = daqWaveform_V != null ? (double[])daqWaveform_V.Clone() : null;
            newSP.enabled = enabled;
            newSP.dirty = dirty || variableStim != variable;
            newSP.amplitudeIncrement_uA = amplitudeIncrement_uA;
            newSP.autoIncrementOn = autoIncrementOn;
            newSP.targetChannel = targetChannel;
            return newSP;   
        }

        public bool AutoIncrementOn
        {
            get { return autoIncrementOn; }
            set { autoIncrementOn = value; }
        }

        public double AmplitudeIncrement_uA
        {
            get { return amplitudeIncrement_uA; }
            set { amplitudeIncrement_uA = value; }
        }

        /// <summary>
        /// if true indicates this stimulator pattern should be included in structure tests
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool Variable
        {
            get { return variable; }
        }

        public WaveParams WaveParams_cpy
        {
            get
            {
                return (WaveParams)waveParams.Clone();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Appends the provided WaveSegment to the StimulatorPattern
        /// </summary>
        /// <param name="ws"></param>
        public void AddSegment(WaveSegment ws)
        {
            waveParams.AppendSegment(ws);
            this.dirty = true;
        }

        /// <summary>
        /// Deletes the segment at the specified index
        /// </summary>
        /// <param name="index"></param>
        public void DeleteSegment(int index)
        {
            waveParams.DeleteSegment(index);
            this.dirty = true;
        }

        /// <summary>
        /// Inserts the WaveSegment ws before the WaveSegment at the specified index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="ws"></param>
        public void InsertSegment (int index, WaveSegment ws)
        {
            waveParams.InsertSegment (index, ws);
            this.dirty = true;
        }

        /// <summary>
        /// Deletes all of the WaveSegments in this StimulatorPattern
        /// </summary>
        public void DeleteAllSegments()
        {
            waveParams.DeleteAllSegments();
            this.dirty = true;
        }

        /// <summary>
        /// Replaces the segment at the specified index with the specified WaveSegment
        /// </summary>
        /// <param name="index"></param>
        /// <param name="ws"></param>
        public void ReplaceSegment(int index, WaveSegment ws)
        {
            waveParams.ReplaceSegment(index, ws);
            this.dirty = true;
        }
        #endregion

        #region private/protected methods
        /// <summary>
        /// Regenerates the cache from WaveParams. A null waveform caches null and still clears
        /// dirty, so Length then reports 0 without recomputing until the next edit.
        /// </summary>
        private void UpdateContinuousWaveform()
        {
            double[] dblArray;
            waveParams.GetContinuousWaveform (out dblArray);
            if (dblArray == null)
            {
                daqWaveform_V = null;
                dirty = false;
                return;
            }

            int dblArrayLength = dblArray.Length;
            this.daqWaveform_V = new double[dblArrayLength];
            UInt32 j;
            for (j = 0; j < dblArrayLength; j++)
            {
                // For example, 300 uA gives 1.5 V, or 15 V clamped to 10 V when variable, and
                // -2500 uA non-variable gives -12.5 V clamped to -10 V.
                double tmp = dblArray [j] / 200.0;
                if (variable)
                    tmp *= 10.0;
                if (tmp < -10)
                    daqWaveform_V[j] = -10;
                else if (tmp > 10)
                    daqWaveform_V[j] = 10;
                else daqWaveform_V[j] = tmp;
            }
            dirty = false;
        }

        /// <summary>
        /// Reading this can trigger a waveform rebuild. It counts samples of the DAQ waveform and
        /// is 0 when there is none.
        /// </summary>
        public int Length
        {
            get
            {
                if (dirty) UpdateContinuousWaveform();
                if (daqWaveform_V != null)
                    return daqWaveform_V.Length;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Builds a new array on each call by reversing the volt scaling. Clamped samples don't
        /// return to their original value: a variable 300 uA sample was stored as 10 V and comes
        /// back as 200 uA.
        /// </summary>
        public double[] ContinuousWaveform_uA_ref
        {
            get
            {
                if (dirty) UpdateContinuousWaveform();
                if (daqWaveform_V == null) return null;
                // convert daq waveform back to user waveform
                int waveformLength = Length;
                double[] userWaveform = new double[waveformLength];
                for (uint i = 0; i < waveformLength; i++)
                {
                    double x = daqWaveform_V[i] * 200.0;
                    userWaveform[i] = variable ? x / 10 : x;
                }
                return userWaveform;
            }
        }

        /// <summary>
        /// Returns the cached array itself, so a caller that writes into it changes the cache until
        /// the next rebuild.
        /// </summary>
        public double[] ContinuousDaqWaveform_V_ref
        {
            get
            {
                if (dirty) UpdateContinuousWaveform();
                return daqWaveform_V;
            }
        }

        /// <summary>
        /// The increment scales with loopNumber + 1, e.g. an increment of 10 uA on loop 0 adds 10
        /// uA. Each call uses a fresh clone, so increments never accumulate across calls.
        /// </summary>
        public double[] GetIncrementedContinuousDaqWaveform_V(int loopNumber)
        {
            // make a copy of the current waveParams
            WaveParams wpCpy = (WaveParams)waveParams.Clone();
            
            // transform this copy by the amplitude factor 
            double autoIncAmount;
            if (autoIncrementOn)
                autoIncAmount = amplitudeIncrement_uA * (loopNumber + 1);
            else
                autoIncAmount = 0;
            PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + autoIncAmount);
            // Increments of 2000 uA or more in magnitude are skipped entirely: with 500 uA per
            // loop, loop 3 gives 500 * 4 = 2000 and the waveform stays at its base amplitude.
            if (Math.Abs(autoIncAmount) < 2000.0)
                wpCpy.IncrementAmplitude(autoIncAmount); 
            
            // generate a daq waveform based on this transformation
            double[] incrementedWaveform_uA;
            wpCpy.GetContinuousWaveform(out incrementedWaveform_uA);
            if (incrementedWaveform_uA == null) return null;
            int waveformLength = incrementedWaveform_uA.Length;
            double[] daqWaveform_V = new double[waveformLength];
            for (uint i = 0; i < waveformLength; i++)
            {
                double tmp = incrementedWaveform_uA[i] / 200.0;
                if (variable) tmp *= 10.0;
                if (tmp < -10.0)
                    daqWaveform_V[i] = -10.0;
                else if (tmp > 10.0)
                    daqWaveform_V[i] = 10.0;
                else daqWaveform_V[i] = tmp;
            }
            return daqWaveform_V;
        }

        /// <summary>
        /// Unlike GetIncrementedContinuousDaqWaveform_V, this multiplies by loopNumber itself, so
        /// loop 0 adds nothing. The same 2000 uA limit applies.
        /// </summary>
        public WaveParams GetIncrementedWaveParams(int loopNumber)
        {
            // make a copy of current waveParms
            WaveParams wpCpy = (WaveParams)waveParams.Clone();

            // transform this copy by the amplitude factor
            double autoIncAmount;
            if (autoIncrementOn)
                autoIncAmount = amplitudeIncrement_uA * loopNumber;
            else
                autoIncAmount = 0;
            
            PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + autoIncAmount);
            // bug fix -- abort requested amplitude increment is too large
            if (Math.Abs(autoIncAmount) < 2000.0)
                wpCpy.IncrementAmplitude(autoIncAmount); 

            return wpCpy;
        }

        public int Repetitions
        {
            get
            {
                return waveParams.Repetitions;
            }

            set
            {
                // Zero is accepted; only negative counts throw the exception built by PDebug.Ex.
                if (value < 0)
                    throw PDebug.Ex(this, "Invalid number of repetitions");

                waveParams.Repetitions = value;
                dirty = true;
            }
        }

        public int SelectedTargetChannel
        {
            get
            {
                return this.targetChannel;
            }

            set
            {
                // Values outside 0..63 are dropped without error and leave the previous channel in
                // place.
                if (value < 0 || value >= 64)
                    return;

                this.targetChannel = value;
                dirty = true;
            }
        }
        #endregion

        #region Save/Read XML
        #region XML tag strings
        private const string enabledTag = "enabled";
        private const string variableTag = "variable";
        private const string repetitionsTag = "repetitions";
        private const string targetChannelTag = "targetChannel";
        private const string amplitudeIncrement_uATag = "amplitude_increment_uA";
        private const string autoIncrement_onTag = "auto_increment_on";
        private const string segmentTag = "wave_segment";
        #endregion

        /// <summary>
        /// Save this media to a file 
        /// </summary>
        /// <param name="sw"></param>
        public void SaveToStream(StreamWriter sw)
        {
            // Writes the settings first and then one wave_segment line per segment, formatted as
            // "type duration amplitude" with the type as an integer. ReadFromXml splits on that
            // single-space format.
            sw.WriteLine("            <stimulator>");
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", enabledTag, enabled));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", variableTag, Variable));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", repetitionsTag, Repetitions));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", targetChannelTag, this.targetChannel));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", amplitudeIncrement_uATag, amplitudeIncrement_uA));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", autoIncrement_onTag, autoIncrementOn));
            
            int numSegs = waveParams.NumSegments;
            for (int i = 0; i < numSegs; i++)
            {
                WaveSegment ws = waveParams.GetSegment_cpy (i);
                sw.WriteLine(String.Format("                    <{0}>{1} {2} {3}</{0}>",
                    segmentTag, (Int32)ws.Type, ws.Duration_ms, ws.Amplitude_uA));
            }

            sw.WriteLine("            </stimulator>");
        }
        
        /// <summary>
        /// Read media from a file
        /// </summary>
        /// <param name="tr"></param>
        public void ReadFromXml(XmlTextReader tr)
        {
            // Starts from an empty WaveParams so the segments read below are appended to nothing
            // left over from earlier. The variable flag is readonly and cannot change here, so its
            // saved tag is not read back.
            waveParams = new WaveParams (defaultRepetitions, 400000.0/20.0);
            dirty = true;

            bool readEnabled = false;
            bool readRepetitions = false;
            bool readAmp = false;
            bool readAutoIncrementOn = false;
            bool readSegment = false;
            bool readTargetChannel = false;

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    // node is beginning of tag
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == enabledTag) readEnabled = true;
                        else if (tr.Name == repetitionsTag) readRepetitions = true;
                        else if (tr.Name == targetChannelTag) readTargetChannel = true;
                        else if (tr.Name == amplitudeIncrement_uATag) readAmp = true;
                        else if (tr.Name == autoIncrement_onTag) readAutoIncrementOn = true;
                        
                        else if (tr.Name == segmentTag) readSegment = true;
                    }
                        // node is end of tag
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == enabledTag) readEnabled = false;
                        else if (tr.Name == repetitionsTag) readRepetitions = false;
                        else if (tr.Name == targetChannelTag) readTargetChannel = false;
                        else if (tr.Name == amplitudeIncrement_uATag) readAmp = false;
                        else if (tr.Name == autoIncrement_onTag) readAutoIncrementOn = false;
                        else if (tr.Name == segmentTag) readSegment = false;
                        else if (tr.Name == "stimulator") return;
                    }
                        // node is text between the tags
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        // Compared against the exact text True that bool formatting writes; any
                        // other text, including lowercase, reads as false.
                        if (readEnabled) Enabled = (tr.Value == "True");
                        // Goes through the property, so a negative count throws and the rest of
                        // the element is left unread.
                        if (readRepetitions) Repetitions = Convert.ToInt32(tr.Value);
                        // Assigns the field directly, so the 0..63 check in SelectedTargetChannel
                        // does not apply here.
                        if (readTargetChannel) this.targetChannel = Convert.ToInt32(tr.Value);
                        if (readAmp) this.AmplitudeIncrement_uA = Convert.ToDouble(tr.Value);
                        if (readAutoIncrementOn) this.AutoIncrementOn = Convert.ToBoolean(tr.Value);
                        if (readSegment)
                        {
                            char[] spaceDelimiter = { ' ' };
                            String[] values = tr.Value.Split(spaceDelimiter);
                            // For example, the text "1 2.5 -100" gives segment type 1, duration
                            // 2.5 and amplitude -100. Fewer than three space-separated values
                            // makes the indexing throw.
                            WaveSegment.SegmentType waveType = (WaveSegment.SegmentType)Convert.ToInt32(values[0]);
                            double duration = Convert.ToDouble(values[1]);
                            double amplitude = Convert.ToDouble(values[2]);
                            WaveSegment ws = new WaveSegment(waveType, duration, amplitude);
                            // Appends through AddSegment, which marks the pattern dirty so the
                            // cached waveform is rebuilt from the segments read here.
                            AddSegment(ws);
                        }
                    }
                } //end if (tr.NodeType || tr.EndNodeType || tr.Text)
            } //end while
        } //end ReadFromXml

        #endregion
    }
}
