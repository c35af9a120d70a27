using System;
using ZenbeLor.Mobius.Logic;
namespace ZenbeLor.Mobius.AcquireMed64R2Data {
	/// <summary>
	/// StimulatorPattern is designed for the Med64 Amplifier.  
	/// A StimulatorPattern object encapsulates a <c>WaveParams</c> object and provides
	/// methods that pertain to the initialization, analysis, and specification of
	/// stimulation waveforms.  
	/// </summary>
	public class StimulatorPattern : ICloneable {

		// default # of repetitions for StimulatorPattern (i.e., # of times waveform will be replayed).
		private const int defaultRepetitions = 1;

		// WaveParams object used to define parameters for stimulation waveform.
		private WaveParams waveParams;
		
		// double array containing analog wave form in volts (for output on DAQpad6071E) representation of waveform
		private double[] daqWaveform_V;
			
		// True if this stimulator pattern is enabled
		private bool enabled;

		// Flag indicating that the analog daq waveform needs to be recalculated.
		private bool dirty;

		// Amount that the amplitude is to be incremented with each stimulator repetition. Sign determines the
		// direction of the change in amplitude.
		private double amplitudeIncrement_uA;
		public double AmplitudeIncrement_uA {
			get {return amplitudeIncrement_uA;}
			set {amplitudeIncrement_uA = value;}
		}
		private bool autoIncrementOn;
		public bool AutoIncrementOn {
			get { return autoIncrementOn; }
			set { autoIncrementOn = value; }
		}
		

		// Gets or sets whether this StimulatorPattern is enabled.
		public bool Enabled {
			get { return enabled; }
			set { enabled = value; }
		}
		
		private readonly bool variable = true;
		public bool Variable {
			get { return variable; }
		}

		public StimulatorPattern(bool variable)
		{
			this.variable = variable;
			waveParams = new WaveParams(defaultRepetitions, Magic.Med64Amp.SamplingFreq_Hz); 
			// Initialize is dirty at first, forcing initialization of continous waveform representation
			dirty = true;
		}
		public object Clone()
		{
			StimulatorPattern s = new StimulatorPattern(this.Variable);
			s.waveParams = (WaveParams)waveParams.Clone();
			s.daqWaveform_V = (this.daqWaveform_V == null) ? null : (double[])this.daqWaveform_V.Clone();
			s.enabled = enabled;
			s.dirty = dirty;
			s.amplitudeIncrement_uA = this.amplitudeIncrement_uA;
			s.autoIncrementOn = this.autoIncrementOn;
			s.targetChannel = this.targetChannel;
			return s;
		}

		public object Clone(bool variableStim)
		{
			StimulatorPattern s = new StimulatorPattern(variableStim);
			s.waveParams = (WaveParams)waveParams.Clone();
			s.daqWaveform_V = (this.daqWaveform_V == null) ? null : (double[])this.daqWaveform_V.Clone();
			s.enabled = enabled;
			s.dirty = dirty || (variableStim != this.Variable);
			s.amplitudeIncrement_uA = this.amplitudeIncrement_uA;
			s.autoIncrementOn = this.autoIncrementOn;
			s.targetChannel = this.targetChannel;
			return s;
		}

		public WaveParams WaveParams_cpy {	
			get {
				return (WaveParams) waveParams.Clone();
			}
		}
		
		public void AddSegment(WaveSegment ws) {
			waveParams.AppendSegment(ws);
			dirty = true;
		}

		public void DeleteSegment(int index) {
			waveParams.DeleteSegment(index);
			dirty = true;
		}

		public void InsertSegment(int index, WaveSegment ws){
			waveParams.InsertSegment(index, ws);
			dirty = true;		
		}

		public void DeleteAllSegments() {
			waveParams.DeleteAllSegments();
			dirty = true;
		}

		public void ReplaceSegment(int index, WaveSegment ws) {
			waveParams.ReplaceSegment(index, ws);
			dirty = true;
		}
				
		// Call this to updated the analog output waveform representation contained in this
		// StimulatorPattern.
		private void UpdateContinuousWaveform() {
			// get a double array (uA) from the StimulationWaveParams and turn it into our 
			// own version (i.e., double array, volts) for our purpose (i.e., output on a DAQpad6071E)
			double[] waveForm_uA;
			waveParams.GetContinuousWaveform(out waveForm_uA);
			if (waveForm_uA == null) {
				daqWaveform_V = null;
				dirty = false;
				return;
			}
			int length = waveForm_uA.Length; 
			daqWaveform_V = new double[length];
			for (uint i=0; i<length; i++) {
				double analogOut_V = (waveForm_uA[i]/Magic.Med64Amp.StimGainBig_uA_per_V);
				if (Variable) {
					analogOut_V *= Magic.Med64Amp.StimKnobDivider;
				}
				if (analogOut_V < -10.0) {
					daqWaveform_V[i] = -10.0;
				} else if (analogOut_V > 10.0) {
					daqWaveform_V[i] = 10.0;
				} else {
					daqWaveform_V[i] = analogOut_V;
				}
			}
			dirty = false;
		}

		// Gets the total length (i.e., # of sample points) of the laid out wave pattern 
		// in the buffer.  
		public int Length {
			get {
				if (dirty)
					UpdateContinuousWaveform();
					if (daqWaveform_V != null)
						return daqWaveform_V.Length;
					else
						return 0;
				}
		}
		
		// Returns a copy of the waveform in uA. The array returned will have length equal
		// to Length. If no wave form exists, a null array will be returned.
		public double[] ContinuousWaveform_uA_ref {
			get {
				if (dirty)
					UpdateContinuousWaveform();
				if (daqWaveform_V == null)
					return null;
				int length = Length;
				double[] ret_value = new double[length];
				for (uint i=0; i<length; i++) {
					double temp = daqWaveform_V[i]*Magic.Med64Amp.StimGainBig_uA_per_V ;
					if (Variable) {
						ret_value[i] = temp/Magic.Med64Amp.StimKnobDivider;
					} else {
						ret_value[i] = temp;
					}
				}
				return ret_value;
			}
		}

		// This value is always in volts and represents the continuous by-sample wave form needed to drive the stim unit 
		// Returns the reference to its internal array. The array should be length equal to Length. 
		// If no wave form exists, a null array will be returned.
		public double[] ContinuousDaqWaveform_V_ref {
			get {
				if (dirty)
					UpdateContinuousWaveform();
				return daqWaveform_V;
			}
		}

		public double[] GetIncrementedContinuousDaqWaveform_V(int loopNumber) {
			WaveParams wp_cpy = (WaveParams)waveParams.Clone();
			double autoIncAmount;
			if (autoIncrementOn)
				autoIncAmount =  AmplitudeIncrement_uA*(loopNumber+1);
			else 
				autoIncAmount = 0;

			ZenbeLor.Tools.Diagnostics.PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + autoIncAmount);
			// if > 2000 uA then assume illegal value and don't increment
			if (Math.Abs(autoIncAmount) < Magic.Med64Amp.StimMaxAmplitude_uA)
				wp_cpy.IncrementAmplitude(autoIncAmount);
			double[] waveForm_uA;
			wp_cpy.GetContinuousWaveform(out waveForm_uA);
			if (waveForm_uA == null) {
				return null;
			}
			int length = waveForm_uA.Length; 
			double[] daqWaveform_V = new double[length];
			for (uint i=0; i<length; i++) {
				double analogOut_V = (waveForm_uA[i]/Magic.Med64Amp.StimGainBig_uA_per_V);
				if (Variable) {
					analogOut_V *= Magic.Med64Amp.StimKnobDivider;
				}
				if (analogOut_V < -10.0) {
					daqWaveform_V[i] = -10.0;
				} else if (analogOut_V > 10.0) {
					daqWaveform_V[i] = 10.0;
				} else {
					daqWaveform_V[i] = analogOut_V;
				}
			}
			return daqWaveform_V;
		}

		public WaveParams GetIncrementedWaveParams(int loopNumber) {
			WaveParams wp_cpy = (WaveParams)waveParams.Clone();
			double autoIncAmount;
			if (autoIncrementOn)
				autoIncAmount =  AmplitudeIncrement_uA*loopNumber;
			else 
				autoIncAmount = 0;

			ZenbeLor.Tools.Diagnostics.PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + autoIncAmount);
			// if > 2000 uA then assume illegal value and don't increment
			if (Math.Abs(autoIncAmount) < Magic.Med64Amp.StimMaxAmplitude_uA)
				wp_cpy.IncrementAmplitude(autoIncAmount);
			return wp_cpy;
		}

		// Gets / sets the number of times the waveform will be repeated.  Value set cannot
		// be less than zero.
		public int Repetitions { 
			get {return waveParams.Repetitions;}
			set {
				if (value < 0) { throw ZenbeLor.Tools.Diagnostics.PDebug.Ex(this,"Invalid number of repetitions");}
				waveParams.Repetitions = value;
				dirty = true;
			}
		}

		// Gets / sets the channel this stimulator is assigned to.  Value set must be
		// nonnegative and less than 64.
		private int targetChannel;
		public int SelectedTargetChannel { 
			get { return targetChannel; }
			set {
				if (value < 0 || value >= Magic.Med64Amp.NumChannels) 
					return;
				targetChannel = value;
				dirty = true;
			}
		}

		
		public void SaveToStream(System.IO.StreamWriter sw) {
			sw.WriteLine("            <stimulator>");
			sw.WriteLine(String.Format("                    <{0}>{1}</{0}>","enabled",enabled));
            sw.WriteLine(String.Format("                    <{0}>{1}</{0}>", "variable", Variable));
			sw.WriteLine(String.Format("                    <{0}>{1}</{0}>","repetitions",this.Repetitions));
			sw.WriteLine(String.Format("                    <{0}>{1}</{0}>","targetChannel",targetChannel));
			sw.WriteLine(String.Format("                    <{0}>{1}</{0}>","amplitude_increment_uA",amplitudeIncrement_uA));
			sw.WriteLine(String.Format("                    <{0}>{1}</{0}>","auto_increment_on",autoIncrementOn));
			int numSegments = waveParams.NumSegments;
			for (int i=0; i<numSegments; i++) {
				WaveSegment ws = waveParams.GetSegment_cpy(i);
				sw.WriteLine(String.Format("                    <{0}>{1} {2} {3}</{0}>","wave_segment",(int)ws.Type,ws.Duration_ms, ws.Amplitude_uA));
			}
			sw.WriteLine("            </stimulator>");
		}
		
		public void ReadFromXml(System.Xml.XmlTextReader tr) {
			waveParams = new WaveParams(1, Magic.Med64Amp.SamplingFreq_Hz);
			dirty = true;
			bool enabled_open = false;
			bool repetitions_open = false;
			bool targetChannel_open = false;
			bool increment_open=false;
			bool auto_increment_open = false;
			bool wave_segment_open = false;

			while (tr.Read()) {
				if (tr.NodeType == System.Xml.XmlNodeType.Element ||
					tr.NodeType == System.Xml.XmlNodeType.EndElement ||
					tr.NodeType == System.Xml.XmlNodeType.Text) {
					if (tr.NodeType == System.Xml.XmlNodeType.Element) {
						if (tr.Name == "enabled") {
							enabled_open = true;	
							continue;
						}
						if (tr.Name == "repetitions") {
							repetitions_open = true;
							continue;
						}
						if (tr.Name == "targetChannel") {
							targetChannel_open = true;
							continue;
						}
						if (tr.Name == "amplitude_increment_uA") {
							increment_open = true;
							continue;
						}
						if (tr.Name == "auto_increment_on") {
							auto_increment_open = true;
							continue;
						}
						if (tr.Name == "wave_segment") {
							wave_segment_open = true;
							continue;
						}
						
					}
					if (tr.NodeType == System.Xml.XmlNodeType.EndElement) {
						if (tr.Name == "enabled") {
							enabled_open = false;	
							continue;
						}
						if (tr.Name == "repetitions") {
							repetitions_open = false;
							continue;
						}
						if (tr.Name == "targetChannel") {
							targetChannel_open = false;
							continue;
						}
						if (tr.Name == "amplitude_increment_uA") {
							increment_open = false;
							continue;
						}
						if (tr.Name == "auto_increment_on") {
							auto_increment_open = false;
							continue;
						}
						if (tr.Name == "wave_segment") {
							wave_segment_open = false;
							continue;
						}
						if (tr.Name == "stimulator") {
							return;
						}
					}
					if (tr.NodeType == System.Xml.XmlNodeType.Text) {
						if (enabled_open) {
							this.Enabled = (tr.Value.Equals(true.ToString()));
						}
						if (repetitions_open) {
							this.Repetitions = Convert.ToInt32(tr.Value);
						}
						if (targetChannel_open) {
							this.targetChannel = Convert.ToInt32(tr.Value);
						}
						if (increment_open) {
							this.AmplitudeIncrement_uA = Convert.ToDouble(tr.Value);
						}
						if (auto_increment_open) {
							this.AutoIncrementOn = Convert.ToBoolean(tr.Value);
						}
						if (wave_segment_open) {
							string s = tr.Value;
							string[] fields = s.Split(' ');
							WaveSegment.SegmentType segType = (WaveSegment.SegmentType)Convert.ToInt32(fields[0]);
							double duration = Convert.ToDouble(fields[1]);
							double amplitude = Convert.ToDouble(fields[2]);
							WaveSegment ws = new WaveSegment(segType, duration, amplitude);
							this.AddSegment(ws);
						}

					}
				}
			}
		}
 
	}
}
