using System;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
	/// <summary>
	/// Encapsulates the waveform table used by StimulatorNode
	/// while providing access functions to modify, retrieve
	/// or serialize this information.
	/// </summary>
	public class StimulatorPattern : ICloneable
	{
		private const int defaultRepetitions = 1;
        
        private WaveParams waveParams;      // Repetitions, duration & waveform setup
        private double[] daqWaveform_V;     // Waveform in actual output volts

        private bool enabled;
        private bool dirty;                 // true when data changed; then refresh buffers
        private double amplitudeIncrement_uA;
        private bool autoIncrementOn;
        
        private int targetChannel;
        
        private readonly bool variable = true;

        public StimulatorPattern(bool variable)
        {
            this.variable = variable;
            waveParams = new WaveParams(defaultRepetitions, 20000.0);
            dirty = true;
        }

        public object Clone()
        {
            StimulatorPattern clone = new StimulatorPattern(this.variable);
            clone.targetChannel = this.targetChannel;
            
            clone.waveParams = (WaveParams)this.waveParams.Clone();
            
            // Deep copy
            clone.daqWaveform_V = this.daqWaveform_V == null ? null : (double[])this.daqWaveform_V.Clone();

            // Primitive types
            clone.enabled = this.enabled;
            clone.dirty = this.dirty;
            clone.amplitudeIncrement_uA = this.amplitudeIncrement_uA;
            clone.autoIncrementOn = this.autoIncrementOn;

            return(clone);
        }

        // Clone
        // Purpose:  Object cloning; specify whether simple or variable stimulator generated
        // Notes:    Used for random seed pattern generation
        public object Clone(bool variableStim)
        {
            StimulatorPattern clone = new StimulatorPattern(variableStim);
            clone.targetChannel = this.targetChannel;
            
            clone.waveParams = (WaveParams)this.waveParams.Clone();
            
            // Deep copy
            clone.daqWaveform_V = this.daqWaveform_V == null ? null : (double[])this.daqWaveform_V.Clone();

            // Primitive types
            clone.enabled = this.enabled;
            clone.dirty = this.dirty || variableStim != this.variable;
            clone.amplitudeIncrement_uA = this.amplitudeIncrement_uA;
            clone.autoIncrementOn = this.autoIncrementOn;

            return(clone);
        }

        // AutoIncrementOn
        // Purpose:  Property access; controls if each successive sweep is incremented by the
        //           AmplitudeIncrement value
        public bool AutoIncrementOn
        {
            get 
            { 
                return(this.autoIncrementOn); 
            }
            set 
            { 
                this.autoIncrementOn = value; 
            }
        }

        // AmplitudeIncrement_uA
        // Purpose:  Automatic stimulus amplitude increment value between successive sweeps
        public double AmplitudeIncrement_uA
        {
            get
            {
                return(amplitudeIncrement_uA);
            }
            set
            {
                amplitudeIncrement_uA = value;
            }
        }

        // Enabled
        // Purpose:  Controls if this set is enabled
        public bool Enabled
        {
            get { return(this.enabled);}
            set { this.enabled = value; }
        }

        // Variable
        // Purpose:  Returns variable vs. simple stimulation status
        public bool Variable 
        {
            get { return(variable); }
        }

        // WaveParams_cpy
        // Purpose:  Returns a clone of the waveParams
        public WaveParams WaveParams_cpy 
        { 
            get { return((WaveParams)waveParams.Clone()); }
        }

        // AddSegment
        // Purpose:  Add a waveform segment to the end of the waveform
        public void AddSegment(WaveSegment ws)
        {
            waveParams.AppendSegment(ws);
            dirty = true;
        }

        // DeleteSegment
        // Purpose:  Deletes a waveform element by position
        public void DeleteSegment(int index)
        {
            waveParams.DeleteSegment(index);
            dirty = true;
        }

        // InsertSegment
        // Purpose:  Inserts a waveform element at the indicated position
        public void InsertSegment(int index, WaveSegment ws)
        {
            waveParams.InsertSegment(index, ws);
            dirty = true;
        }

        // DeleteAllSegments
        // Purpose:  Deletes all waveform elements
        public void DeleteAllSegments()
        {
            waveParams.DeleteAllSegments();
            dirty = true;
        }

        // ReplaceSegment
        // Purpose:  Replaces a waveform element
        public void ReplaceSegment(int index, WaveSegment ws)
        {
            waveParams.ReplaceSegment(index, ws);
            dirty = true;
        }

        // UpdateContinuousWaveform
        // Purpose:  Updates the daqWaveform_V array updating only the post-attenuator
        //           signals.
        private void UpdateContinuousWaveform()
        {
            double[] waveform_uA;

            // Fetch the sweep's continuous waveform in uA
            waveParams.GetContinuousWaveform(out waveform_uA);
            
            if (waveform_uA == null)
            {
                daqWaveform_V = null;
                dirty = false;
                return;
            }

            int length = waveform_uA.Length;
            daqWaveform_V = new double[length];

            // Apply the post-attenuator attenuation mode multiplier
            double gain_Vmo_Vin = this.variable ? 10.0 : 1.0; // 10.0 for variable, 1.0 for simple
            for (uint i=0;i<length;i++)
            {
                double volts = (waveform_uA[i] / 200.0) * gain_Vmo_Vin;

                // Limit to +-10V
                if (volts < -10.0)
                    daqWaveform_V[i] = -10.0;
                else if (volts > 10.0)
                    daqWaveform_V[i] = 10.0;
                else
                    daqWaveform_V[i] = volts;
            }

            dirty = false;
        }

        // Length
        // Purpose:  Number of samples in the continuous waveform
        public int Length
        {
            get
            {
                // Refresh buffers if dirty
                if (this.dirty)
                    UpdateContinuousWaveform();

                if (daqWaveform_V != null)
                    return(daqWaveform_V.Length);
                else
                    return(0);
            }
        }

        // ContinuousWaveform_uA_ref
        // Purpose:  Access the post-attenuator continuous waveform (uA)
        public double[] ContinuousWaveform_uA_ref
        {
            get
            {
                // Refresh buffers if dirty
                if (this.dirty)
                    UpdateContinuousWaveform();

                if (daqWaveform_V == null)
                    return(null);
                else
                {
                    int len = this.Length;
                    double[] uA = new double[len];
                    
                    for (uint i=0;i<len;i++)
                    {
                        double current = (daqWaveform_V[i] * 200.0);
                        uA[i] = this.variable ? (current / 10.0) : current;
                    }

                    return(uA);
                }
            }
        }
        // ContinuousDaqWaveform_V_ref
        // Purpose:  Access the DAQ voltage information for waveform outputs
        public double[] ContinuousDaqWaveform_V_ref
        {
            get
            {
                // Refresh buffers if dirty
                if (this.dirty)
                    UpdateContinuousWaveform();

                return(this.daqWaveform_V);
            }
        }

        // GetIncrementedContinuousDaqWaveform_V
        // Purpose:  Performs an automated increment on the stimulation amplitude
        //           based on the sweep number
        public double[] GetIncrementedContinuousDaqWaveform_V(int loopNumber)
        {
            WaveParams localWaveParams = (WaveParams)waveParams.Clone();

            double amplitudeChange_uA;
            if (this.autoIncrementOn)
                amplitudeChange_uA = this.amplitudeIncrement_uA * (loopNumber+1);
            else
                amplitudeChange_uA = 0;

            PDebug.Tag(this, "loopNumber = "+loopNumber+" AutoIncAmount = "+amplitudeChange_uA);

            if (Math.Abs(amplitudeChange_uA) < 2000.0)
                localWaveParams.IncrementAmplitude(amplitudeChange_uA);

            // Fetch the sweep's continuous waveform in uA
            double[] waveform_uA;
            localWaveParams.GetContinuousWaveform(out waveform_uA);
            
            if (waveform_uA == null)
                return(null);

            int length = waveform_uA.Length;
            double[] daqWaveform_V = new double[length];

            // Apply the post-attenuator attenuation mode multiplier
            double gain_Vmo_Vin = this.variable ? 10.0 : 1.0; // 10.0 for variable, 1.0 for simple
            for (uint i=0;i<length;i++)
            {
                double volts = (waveform_uA[i] / 200.0) * gain_Vmo_Vin;

                // Limit to +-10V
                if (volts < -10.0)
                    daqWaveform_V[i] = -10.0;
                else if (volts > 10.0)
                    daqWaveform_V[i] = 10.0;
                else
                    daqWaveform_V[i] = volts;
            }

            return(daqWaveform_V);
        }

        // GetIncrementedWaveParams
        // Purpose:  Performs an automated increment on the stimulation amplitude
        //           based on the sweep number
        // Returns:  A clone of the WaveParams
        public WaveParams GetIncrementedWaveParams(int loopNumber)
        {
            WaveParams localWaveParams = (WaveParams)waveParams.Clone();

            double amplitudeChange_uA;
            if (this.autoIncrementOn)
                amplitudeChange_uA = this.amplitudeIncrement_uA * loopNumber;
            else
                amplitudeChange_uA = 0;

            PDebug.Tag(this,"loopNumber = "+loopNumber+" AutoIncAmount = "+amplitudeChange_uA);

            if (Math.Abs(amplitudeChange_uA) < 2000.0)
                localWaveParams.IncrementAmplitude(amplitudeChange_uA);

            return(localWaveParams);
        }

        // Repetitions
        // Purpose:  Retrieve/set the # of repetitions of this wave protocol
        public int Repetitions
        {
            get { return(waveParams.Repetitions); }
            set 
            {
                if (value < 0)
                    throw(PDebug.Ex(this,"Invalid number of repetitions"));
                waveParams.Repetitions = value;
                dirty = true;
            }
        }

        // Targeted Channel
        // Purpose:   Provides property access to the targeted stimulation channel
        //            for this pattern (0-indexed).  Only one channel can be targeted
        //            for each stimulation pattern.
        public int SelectedTargetChannel
        {
            get { return(this.targetChannel); }
            set
            {
                if (value < 0 || value >= 64)
                    return;

                targetChannel = value;
                dirty = true;
            }
        }
        #region XML Serialization

        // SaveToStream
        // Purpose:  Saves this object to an XML stream.
        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <stimulator>");
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>","enabled",this.enabled));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>","variable",variable));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>","repetitions",this.Repetitions));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>","targetChannel",this.targetChannel));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>","amplitude_increment_uA",amplitudeIncrement_uA));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>","auto_increment_on",autoIncrementOn));

            int numSegments = this.waveParams.NumSegments;
            for(int i=0;i<numSegments;i++)
            {
                WaveSegment ws = this.waveParams.GetSegment_cpy(i);
                sw.WriteLine(string.Format("                    <{0}>{1} {2} {3}</{0}>","wave_segment",(int)ws.Type,ws.Duration_ms,ws.Amplitude_uA));
            }
            sw.WriteLine("            </stimulator>");
        }

        // ReadFromXml
        // Purpose:  Reads an object from an open XmlTextReader stream.
        public void ReadFromXml(XmlTextReader tr)
        {
            // Reset all data values
            this.waveParams = new WaveParams(defaultRepetitions, 20000.0);
            dirty = true;

            // Reading flags
            bool readingEnabled = false;
            bool readingRepetitions = false;
            bool readingAmpInc = false;
            bool readingAutoInc = false;
            bool readingWaveSegment = false;
            bool readingTargetChannel = false;

            while(tr.Read())
            {
                // Elements, end elements & text nodes only
                if (tr.NodeType != XmlNodeType.Element && tr.NodeType != XmlNodeType.EndElement && tr.NodeType != XmlNodeType.Text)
                    continue;

                // Start element detected
                if (tr.NodeType == XmlNodeType.Element)
                {
                    if (tr.Name == "enabled") readingEnabled = true;
                    else if (tr.Name == "repetitions") readingRepetitions = true;
                    else if (tr.Name == "targetChannel") readingTargetChannel = true;
                    else if (tr.Name == "amplitude_increment_uA") readingAmpInc = true;
                    else if (tr.Name == "auto_increment_on") readingAutoInc = true;
                    else if (tr.Name == "wave_segment") readingWaveSegment = true;

                    continue;
                }

                // End element detected
                if (tr.NodeType == XmlNodeType.EndElement)
                {
                    if (tr.Name == "enabled") readingEnabled = false;
                    else if (tr.Name == "repetitions") readingRepetitions = false;
                    else if (tr.Name == "targetChannel") readingTargetChannel = false;
                    else if (tr.Name == "amplitude_increment_uA") readingAmpInc = false;
                    else if (tr.Name == "auto_increment_on") readingAutoInc = false;
                    else if (tr.Name == "wave_segment") readingWaveSegment = false;
                    else if (tr.Name == "stimulator") return;

                    continue;
                }

                // Text element detected
                if (tr.NodeType == XmlNodeType.Text)
                {
                    if (readingEnabled)
                        Enabled = tr.Value == "True" ? true : false;
                    if (readingRepetitions)
                        Repetitions = Convert.ToInt32(tr.Value);
                    if (readingTargetChannel)
                        this.targetChannel = Convert.ToInt32(tr.Value);
                    if (readingAmpInc)
                        AmplitudeIncrement_uA = Convert.ToDouble(tr.Value);
                    if (readingAutoInc)
                        AutoIncrementOn = Convert.ToBoolean(tr.Value);
                    if (readingWaveSegment)
                    {
                        // Construct a WaveSegment and add to the WaveParams list
                        string[] subToken = tr.Value.Split(' ');
                        WaveSegment.SegmentType type = (WaveSegment.SegmentType)Convert.ToInt32(subToken[0]);
                        double duration_ms = Convert.ToDouble(subToken[1]);
                        double amplitude_uA = Convert.ToDouble(subToken[2]);
                        WaveSegment ws = new WaveSegment(type,duration_ms,amplitude_uA);
                        this.AddSegment(ws);
                    }
                }
            }
        }
        #endregion
    }
}
