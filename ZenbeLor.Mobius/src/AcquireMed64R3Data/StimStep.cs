/*
 * Holds one stimulation step: an array of StimulatorPattern objects sized by the constructor, the
 * index of the selected stimulator, and flags for enabled, continuous output and inverted pulse.
 * GetDaqWaveforms copies each enabled pattern's loop-adjusted waveform into two two-row arrays,
 * stimulators 0 and 1 into the first and 2 and 3 into the second. SaveToStream writes the flags
 * and then each stimulator as XML text. ReadFromXml reads that layout back and needs the
 * stimulators array to exist already, so the instance must come from the three-argument
 * constructor.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
	//-------------------------------------------------------------------------//
	public class StimStep : System.ICloneable
	{
		/// <summary>
		/// Added to the DAQ buffer length only when output is not continuous, so a longest pulse of
		/// 100 samples gives a buffer of 101.
		/// </summary>
		public const int StimMargin = 1; // assume this min time between pulses

		private StimulatorPattern[] stimulators;
		private bool             enabled;
		/// <summary>
		/// Defaults to 0; the setter accepts only 0..3 and ignores anything else.
		/// </summary>
		private int              selectedStimulatorIndex; // 0..3 or Math.Min(numStimSteps-1,3)

		/// <summary>
		/// These defaults matter only after the parameterless constructor; Clone overwrites them.
		/// </summary>
		private int              numStimSteps = 1;	// default value, actual value set by constructor
		private int              numStimulators = 2;   // default value, actual value set by constructor
		/// <summary>
		/// Passed to every StimulatorPattern created here or in ReadFromXml.
		/// </summary>
		private int              numStimTargets;
		private bool             continuousOutput;
		private bool             addInvertedPulse;

		public StimStep() { }

		/// <summary>
		/// Creates one fresh StimulatorPattern per stimulator; nStimSteps is only stored.
		/// </summary>
		public StimStep(int nStimSteps, int numStimulators, int numStimTargets)
		{
			this.numStimSteps = nStimSteps;
			this.numStimulators = numStimulators;
			this.numStimTargets = numStimTargets;
			this.stimulators = new StimulatorPattern[numStimulators];
			for (int i = 0; i < numStimulators; ++i)
				stimulators[i] = new StimulatorPattern(numStimTargets);
		}

		/// <summary>
		/// Builds a new pattern array and fills it with each pattern's own Clone result, so the
		/// copy does not share the array with this step.
		/// </summary>
		public System.Object Clone()
		{
			StimStep newStimStep = new StimStep();
			newStimStep.numStimSteps = this.numStimSteps;
			newStimStep.numStimulators = this.numStimulators;
			newStimStep.numStimTargets = this.numStimTargets;
			newStimStep.stimulators = new StimulatorPattern[this.numStimulators];

			newStimStep.enabled = this.enabled;
			newStimStep.selectedStimulatorIndex = this.selectedStimulatorIndex;
			newStimStep.continuousOutput = this.continuousOutput;
			newStimStep.addInvertedPulse = this.addInvertedPulse;

			for (int i = 0; i < this.numStimulators; ++i)
				newStimStep.stimulators[i] = (StimulatorPattern)this.stimulators[i].Clone();

			return newStimStep;
		}

		// return length of stimulus
		public int GetMaxLength()
		{
			// Only enabled stimulators count: lengths 5 (enabled) and 9 (disabled) give 5, and no
			// enabled stimulator gives the floor of 2.
			int stimLength = 0;
			for (int i = 0; i < this.numStimulators; ++i)
				if (stimulators[i].Enabled)
					stimLength = Math.Max(stimLength, stimulators[i].Length);

			// Pulse length must be a minimum of two points such that the second point
			// can be the last with a value of zero.
			if (stimLength < 2)
				stimLength = 2;
				
			return stimLength;
		}

		public bool Enabled
		{
			get { return this.enabled; }
			set { this.enabled = value; }
		}

		/// Get pattern for all 4 stimulators
		public StimulatorPattern[] Stimulators_ref
		{
			get { return this.stimulators; }
		}

		/// Get selected stimulator
		public StimulatorPattern SelectedStimulator_ref
		{
			get
			{
				// Unlike GetStimulator_ref, this indexes without a range check.
				return this.stimulators[this.selectedStimulatorIndex];
			}
		}

		/// Get stimulator by index (0..3)
		public StimulatorPattern GetStimulator_ref(int index)
		{
			// Out-of-range indices give null rather than an exception, so callers must check the
			// result.
			if ((index < 0) || (index >= this.numStimulators))
				return null;

			return this.stimulators[index];
		}

		/// Get/set index of selected stimulator
		public int SelectedStimulatorIndex
		{
			get { return this.selectedStimulatorIndex; }
			set
			{
				// The bound is the constant 4, not numStimulators; rejected values leave the
				// current index unchanged.
				if (value < 0 || value >= 4)
					return;

				this.selectedStimulatorIndex = value;
			}
		}

		/// Continuous data output every sec, 2 sec, etc.?
		public bool ContinuousOutput
		{
			get { return this.continuousOutput; }
			set { this.continuousOutput = value; }
		}


		/// Add inverted pulse waveform to be performance balanced
		public bool AddInvertedPulse
		{
			get { return this.addInvertedPulse; }
			set { this.addInvertedPulse = value; }
		}

		/// <summary>
		/// Stimulators that are absent or disabled leave their rows all zero, as do samples past a
		/// pattern's Length. Each copy loop runs to that pattern's Length, so Length must not
		/// exceed the buffer length.
		/// </summary>
		public void GetDaqWaveforms(out double[,] daqData0, out double[,] daqData1, int maxStimLength, int loopNumber)
		{
			// For all stimulation patterns (x 4)
			int stimLength;
			int daqLength;

			// With maxStimLength 50, continuous output gives 50 samples and pulsed output gives
			// 51, the extra one staying zero.
			daqLength = this.continuousOutput ? maxStimLength : maxStimLength + StimMargin;

			daqData0 = new double[2, daqLength];
			daqData1 = new double[2, daqLength];

			// Stimulators 0 and 1 are read without a count check, so at least two must exist.
			if (this.stimulators[0].Enabled)
			{
				stimLength = this.stimulators[0].Length;
				double[] resultWave = this.stimulators[0].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < stimLength; ++i)
					daqData0[0, i] = resultWave[i];
			}

			if (this.stimulators[1].Enabled)
			{
				stimLength = this.stimulators[1].Length;
				double[] resultWave = this.stimulators[1].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < stimLength; ++i)
					daqData0[1, i] = resultWave[i];
			}

			// Guards the array index when only two stimulators were created.
			if (this.numStimulators > 2 && this.stimulators[2].Enabled)
			{
				stimLength = this.stimulators[2].Length;
				double[] resultWave = this.stimulators[2].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < stimLength; ++i)
					daqData1[0, i] = resultWave[i];
			}

			if (this.numStimulators > 3 && this.stimulators[3].Enabled)
			{
				stimLength = this.stimulators[3].Length;
				double[] resultWave = this.stimulators[3].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < stimLength; ++i)
					daqData1[1, i] = resultWave[i];
			}
		}



		// By passing the loopNumber into this function we can increment the amplitude automatically on each loop.
		public WaveParams GetWaveParams(int loopNumber, int stimulatorIndex)
		{
			// Returns null for a disabled stimulator; stimulatorIndex is not range-checked.
			WaveParams iwp = null;
			if (this.stimulators[stimulatorIndex].Enabled)
			{
				iwp = this.stimulators[stimulatorIndex].GetIncrementedWaveParams(loopNumber);
			}
			return iwp;
		}


		/// <summary>
		/// Element names match those ReadFromXml looks for, and bools are written as
		/// "True"/"False", the form ReadFromXml compares against.
		/// </summary>
		public void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <stim_step>");
			sw.WriteLine("                    <{0}>{1}</{0}>", "enabled", this.enabled);
			sw.WriteLine("                    <{0}>{1}</{0}>", "selected_index", this.selectedStimulatorIndex);
			sw.WriteLine("                    <{0}>{1}</{0}>", "continuous_output", this.continuousOutput);
			sw.WriteLine("                    <{0}>{1}</{0}>", "addInvertedPulse", this.addInvertedPulse);

			for (int i = 0; i < numStimulators; i++)
			{
				this.stimulators[i].SaveToStream(sw);
			}
			sw.WriteLine("            </stim_step>");
		}


		/// <summary>
		/// Replaces every pattern with a fresh one, then scans forward until the closing stim_step
		/// tag. Each stimulator element goes to the next pattern in document order, so more
		/// stimulator elements than numStimulators would index past the array.
		/// </summary>
		public void ReadFromXml(XmlTextReader tr)
		{
			int stimulatorIndex = 0;
			// create storage for stimulators
			for (int i = 0; i < numStimulators; ++i)
			{
				this.stimulators[i] = new StimulatorPattern(this.numStimTargets);
			}

			// Each flag is set on its start tag and cleared on its end tag, so a text node is
			// assigned only to the element that encloses it.
			bool reading_enabled = false;
			bool reading_selectedIndex = false;
			bool reading_continuousOutput = false;
			bool reading_addInvertedPulse = false;

			while (tr.Read())
			{
				switch (tr.NodeType)
				{
					case XmlNodeType.Element:
						if (tr.Name == "enabled")
						{
							reading_enabled = true;
						}
						else if (tr.Name == "selected_index")
						{
							reading_selectedIndex = true;
						}
						else if (tr.Name == "continuous_output")
						{
							reading_continuousOutput = true;
						}
						else if (tr.Name == "addInvertedPulse")
						{
							reading_addInvertedPulse = true;
						}
						else if (tr.Name == "stimulator")
						{
							this.stimulators[stimulatorIndex++].ReadFromXml(tr);
						}
						break;
					case XmlNodeType.EndElement:
						if (tr.Name == "enabled")
						{
							reading_enabled = false;
						}
						else if (tr.Name == "selected_index")
						{
							reading_selectedIndex = false;
						}
						else if (tr.Name == "continuous_output")
						{
							reading_continuousOutput = false;
						}
						else if (tr.Name == "addInvertedPulse")
						{
							reading_addInvertedPulse = false;
						}
						else if (tr.Name == "stim_step")
						{
							return;
						}
						break;
					case XmlNodeType.Text:
						if (reading_enabled)
						{
							// The comparison is exact and case-sensitive: any text other than
							// "True" gives false.
							Enabled = (tr.Value == "True");
						}
						if (reading_selectedIndex)
						{
							// Non-numeric text makes Convert.ToInt32 throw; a number outside 0..3
							// is dropped by the setter.
							SelectedStimulatorIndex = Convert.ToInt32(tr.Value);
						}
						if (reading_continuousOutput)
						{
							ContinuousOutput = (tr.Value == "True");
						}
						if (reading_addInvertedPulse)
						{
							// Writes the field directly, which has the same effect here because
							// the property setter does nothing else.
							addInvertedPulse = (tr.Value == "True");
						}
						break;
				}
			}
		}
	}
}
