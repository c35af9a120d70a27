using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64Data
{

    // This class is the primary descriptor for an individual stimulator pattern.
    // It retains a vector of wave segments, as well as other parameters that characterize
    // what its doing (see protected member variables).
    public class StimulatorPattern : ICloneable
    {
        private const int defaultRepetitions = 1;
        private WaveParams waveParams;
        private double[] daqWaveform_V;
        private bool enabled;
        private bool dirty;
        private double amplitudeIncrement_uA;
        private bool autoIncrementOn;
        private int targetChannel;
        private readonly bool variable = true;
        public StimulatorPattern(bool variable)
        {
            this.variable = variable;
            this.waveParams = new WaveParams(defaultRepetitions, 20000.0);
            this.dirty = true;
        }

        // cloneable interface
        public object Clone()
        {
            StimulatorPattern s = new StimulatorPattern(variable);
            s.waveParams = (WaveParams)this.waveParams.Clone();
            s.daqWaveform_V = this.daqWaveform_V == null ? null : (double[])this.daqWaveform_V.Clone();
            s.enabled = this.enabled;
            s.dirty = this.dirty;
            s.targetChannel = this.targetChannel;
            s.amplitudeIncrement_uA = this.amplitudeIncrement_uA;
            s.autoIncrementOn = this.autoIncrementOn;
            return s;

        }

        public object Clone(bool variableStim)
        {
            StimulatorPattern s = new StimulatorPattern(variableStim);
            s.waveParams = (WaveParams)this.waveParams.Clone();
            s.daqWaveform_V = this.daqWaveform_V == null ? null : (double[])this.daqWaveform_V.Clone();
            s.enabled = this.enabled;
            s.dirty = this.dirty || variableStim != this.variable;
            s.targetChannel = this.targetChannel;
            s.amplitudeIncrement_uA = this.amplitudeIncrement_uA;
            s.autoIncrementOn = this.autoIncrementOn;
            return s;

        }

        #region auto-increment

        public bool AutoIncrementOn
        {
            get
            {
                return this.autoIncrementOn;
            }
            set
            {
                this.autoIncrementOn = value;
            }
        }

        public double AmplitudeIncrement_uA
        {
            get
            {
                return this.amplitudeIncrement_uA;
            }
            set
            {
                this.amplitudeIncrement_uA = value;
            }
        }

        #endregion

        #region properties

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        public bool Variable
        {
            get
            {
                return this.variable;
            }
        }

        /// <summary>
        /// Return a copy of the WaveParams attached to this stimulator pattern.
        /// The reference can be used to increment the pattern's
        /// amplitude, using such methods as WaveParams.IncrementAmplitude()
        /// </summary>
        public WaveParams WaveParams_cpy
        {
            get
            {
                return (WaveParams)this.waveParams.Clone();
            }
        }

        #endregion

        #region manage segment list

        public void AddSegment(WaveSegment ws)
        {
            this.waveParams.AppendSegment(ws);
            this.dirty = true;
        }

        public void DeleteSegment(int index)
        {
            this.waveParams.DeleteSegment(index);
            this.dirty = true;
        }

        public void InsertSegment(int index, WaveSegment ws)
        {
            this.waveParams.InsertSegment(index, ws);
            this.dirty = true;
        }

        public void DeleteAllSegments()
        {
            this.waveParams.DeleteAllSegments();
            this.dirty = true;
        }

        public void ReplaceSegment(int index, WaveSegment ws)
        {
            this.waveParams.ReplaceSegment(index, ws);
            this.dirty = true;
        }


        #endregion

        #region waveform management

        // obtain a fresh copy of the waveform. 
        private void UpdateContinuousWaveform()
        {
            // get a waveform that contains just the linear progression, then the number of repetitions.
            double[] continuous_uA;
            this.waveParams.GetContinuousWaveform(out continuous_uA);

            if (continuous_uA == null)
            {
                this.daqWaveform_V = null;
                this.dirty = false;
                return;
            }
            
            int len = continuous_uA.Length;

            this.daqWaveform_V = new double[len];

            for (uint i = 0; i < len; i++)
            {
                // convert current (uA) to voltage (V)
                double volts = continuous_uA[i] / 200.0;
                // convert the voltage to f64 (for variable), or to StimulusRack voltage (for constant)
                if (this.variable)
                {
                    volts *= 10.0;
                }

                // clip it
                if (volts < -10.0)
                {
                    this.daqWaveform_V[i] = -10.0;
                }
                else if (volts > 10.0)
                {
                    this.daqWaveform_V[i] = 10.0;
                }
                else
                {
                    this.daqWaveform_V[i] = volts;
                }

            }

            this.dirty = false;
        }

        /// <summary>
        /// Get the length (in scans) of the waveform
        /// </summary>
        public int Length
        {
            get
            {
                if (this.dirty)
                {
                    UpdateContinuousWaveform();
                }
                if (this.daqWaveform_V != null)
                {
                    return this.daqWaveform_V.Length;
                }
                else
                {
                    return 0;
                }

            }
        }

        // this property can be used to read back the contents of the daq voltages.
        /// <summary>
        /// Get the voltages for each scan, converted to current. 
        /// The voltages are clipped such that they never get bigger than 10.0V
        /// or less than -10.0V.
        /// </summary>
        /// <returns>null if the waveform is incomplete and therefore useless, else a new
        /// double array.</returns>
        public double[] ContinuousWaveform_uA_ref
        {
            get
            {
                if (this.dirty)
                {
                    UpdateContinuousWaveform();
                }

                if (this.daqWaveform_V == null)
                {
                    return null;
                }


                int len = Length;

                double[] volts = new double[len];

                for (uint i = 0; i < len; i++)
                {
                    double current = this.daqWaveform_V[i] * 200.0;
                    volts[i] = this.variable ? current / 10.0 : current;
                }

                return volts;      // a new array, not a reference to our array

            }
        }

        // helper function for the StimulusRack object
        /// <summary>
        /// Get a reference to the voltages for each scan, converted to scaled daq voltages
        /// The values are clipped such that they never get bigger than 10.0V
        /// or less than -10.0V.
        /// This method exposes a reference, not a copy, so it's use must be
        /// single threaded if the reference is altered.
        /// </summary>
        /// <returns>null if the waveform is incomplete and therefore useless, otherwise a reference to
        /// the double array.</returns>
        public double[] ContinuousDaqWaveform_V_ref
        {
            get
            {
                if (this.dirty)
                {
                    UpdateContinuousWaveform();
                }

                return this.daqWaveform_V;      // reference to local array.          
            }
        }


        /// <summary>
        /// Returns a copy of the incremented stimulator waveform. The waveform will contain
        /// the number of repetitions specified for the stimulator, if more than one.
        /// </summary>
        /// <param name="loopNumber">
        /// The auto-increment multiplier. If auto-increment is on for the pattern, the returned
        /// waveform will be shifted in the current axis by this * amount.
        /// </param>
        /// <returns>A reference to a copy of the scan array. null if the pattern has no segments.</returns>
        public double[] GetIncrementedContinuousDaqWaveform_V(int loopNumber)
        {
            WaveParams w = (WaveParams)this.waveParams.Clone();

            // Most stimulators need to be incremented.
            double amountInIncrsOfActualUnits;

            if (this.autoIncrementOn)
            {                
                amountInIncrsOfActualUnits = this.amplitudeIncrement_uA * loopNumber;
            }
            else
            {
                amountInIncrsOfActualUnits = 0;
            }

            PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + amountInIncrsOfActualUnits);
            // preliminary check to make sure its within range
            if (Math.Abs(amountInIncrsOfActualUnits) < 2000.0)
            {
                w.IncrementAmplitude(amountInIncrsOfActualUnits);
            }

            // Get the new waveform.
            double[] continuous_uA;
            w.GetContinuousWaveform(out continuous_uA);

            if (continuous_uA == null)
            {
                return null;
            }

            int len = continuous_uA.Length;

            double[] daqWaveform_V = new double[len];

            for (uint i = 0; i < len; i++)
            {
                // convert current (uA) to voltage (V)
                double volts = continuous_uA[i] / 200.0;
                // convert the voltage to f64 (for variable), or to StimulusRack voltage (for constant)
                if (this.variable)
                {
                    volts *= 10.0;
                }

                // clip it
                if (volts < -10.0)
                {
                    daqWaveform_V[i] = -10.0;
                }
                else if (volts > 10.0)
                {
                    daqWaveform_V[i] = 10.0;
                }
                else
                {
                    daqWaveform_V[i] = volts;
                }

            }

            return daqWaveform_V;

        }

        /// <summary>
        /// Returns a copy of the incremented stimulator description. 
        /// </summary>
        /// <param name="loopNumber">
        /// The auto-increment multiplier. If auto-increment is on for the pattern, the returned
        /// waveform will be shifted in the current axis by this * amount.
        /// </param>
        /// <returns></returns>
        public WaveParams GetIncrementedWaveParams(int loopNumber)
        {
            WaveParams w = (WaveParams)this.waveParams.Clone();

            // Most stimulators need to be incremented.
            double amountInIncrsOfActualUnits;

            if (this.autoIncrementOn)
            {
                amountInIncrsOfActualUnits = this.amplitudeIncrement_uA * loopNumber;
            }
            else
            {
                amountInIncrsOfActualUnits = 0;
            }

            // preliminary check to make sure its within range
            PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + amountInIncrsOfActualUnits);
            if (Math.Abs(amountInIncrsOfActualUnits) < 2000.0)
            {
                w.IncrementAmplitude(amountInIncrsOfActualUnits);
            }

            return w;
        }


        #endregion

        #region vanilla properties

        /// <summary>
        /// Get or set the number of repetitions of the segment list.
        /// </summary>
        public int Repetitions
        {
            get
            {
                return waveParams.Repetitions;
            }
            set
            {
                if (value < 0)
                {
                    throw PDebug.Ex(this, "Invalid number of repetitions");
                }

                waveParams.Repetitions = value;
                dirty = true;
            }
        }

        /// <summary>
        /// Get or set the target stim channel of this pattern.
        /// Values outside the valid channel range are ignored.
        /// </summary>
        public int SelectedTargetChannel
        {
            get { return targetChannel; }
            set
            {
                // Valid stimulator target channels are those which are in the range.
                if (value < 0 || value >= 64)
                {
                    return;
                }

                this.targetChannel = value;
                this.dirty = true;
            }
        }

        #endregion



        // Serialization
        public void SaveToStream(StreamWriter sw)
        {
            // save the frontmost data, then the list.
            sw.WriteLine("            <stimulator>");
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", "enabled", enabled));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", "variable", variable));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", "repetitions", Repetitions));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>",
                "targetChannel", targetChannel));

            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", "amplitude_increment_uA", amplitudeIncrement_uA));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", "auto_increment_on", autoIncrementOn));

            for (int i = 0, len = waveParams.NumSegments; i < len; i++)
            {
                WaveSegment ws = waveParams.GetSegment_cpy(i);
            // to extend to include gated parameters, add extra number here and in the
            // file reader
                sw.WriteLine(String.Format("                    <{0}>{1} {2} {3}</{0}>",
                    "wave_segment", (int)ws.Type, ws.Duration_ms, ws.Amplitude_uA));
            }


            sw.WriteLine("            </stimulator>");

        }
        
        // Serialization
        public void ReadFromXml(XmlTextReader tr)
        {
            waveParams = new WaveParams(defaultRepetitions, 20000.0);
            dirty = true;

            bool enabled_mode = false;
            bool repetitions_mode = false;
            bool amp_mode = false;
            bool auto_mode = false;
            bool wave_mode = false;
            bool targetChannel_mode = false;

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "enabled")
                        {
                            enabled_mode = true;
                            continue;
                        }
                        else if (tr.Name == "repetitions")
                        {
                            repetitions_mode = true;
                            continue;
                        }
                        else if (tr.Name == "targetChannel")
                        {
                            targetChannel_mode = true;
                            continue;
                        }
                        else if (tr.Name == "amplitude_increment_uA")
                        {
                            amp_mode = true;
                            continue;
                        }
                        else if (tr.Name == "auto_increment_on")
                        {
                            auto_mode = true;
                            continue;
                        }
                        else if (tr.Name == "wave_segment")
                        {
                            wave_mode = true;
                            continue;
                        }
                    }

                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "enabled")
                        {
                            enabled_mode = false;
                            continue;
                        }
                        else if (tr.Name == "repetitions")
                        {
                            repetitions_mode = false;
                            continue;
                        }
                        else if (tr.Name == "targetChannel")
                        {
                            targetChannel_mode = false;
                            continue;
                        }
                        else if (tr.Name == "amplitude_increment_uA")
                        {
                            amp_mode = false;
                            continue;
                        }
                        else if (tr.Name == "auto_increment_on")
                        {
                            auto_mode = false;
                            continue;
                        }
                        else if (tr.Name == "wave_segment")
                        {
                            wave_mode = false;
                            continue;
                        }
                        else if (tr.Name == "stimulator")
                        {
                            break;
                        }

                    }

                    if (tr.NodeType == XmlNodeType.Text)
                    {

                        if (enabled_mode == true)
                        {
                            Enabled = (tr.Value == "True");
                        }
                        if (repetitions_mode == true)
                        {
                            Repetitions = Convert.ToInt32(tr.Value);
                        }
                        if (targetChannel_mode == true)
                        {
                            targetChannel = Convert.ToInt32(tr.Value);
                        }
                        if (amp_mode == true)
                        {
                            AmplitudeIncrement_uA = Convert.ToDouble(tr.Value);
                        }
                        if (auto_mode == true)
                        {
                            AutoIncrementOn = Convert.ToBoolean(tr.Value);
                        }
                        if (wave_mode == true)
                        {
                            string[] settingStrings = tr.Value.Split(new Char[] { ' ' });
                            WaveSegment.SegmentType type = (WaveSegment.SegmentType)Convert.ToInt32(settingStrings[0]);
                            double dur = Convert.ToDouble(settingStrings[1]);
                            double amp = Convert.ToDouble(settingStrings[2]);
                            WaveSegment s = new WaveSegment(type, dur, amp);
                            AddSegment(s);
                        }


                    }


                }

            }


        }
    }
}
