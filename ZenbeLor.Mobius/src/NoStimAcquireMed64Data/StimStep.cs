/*
 * Models one stimulation step: four stimulator patterns, plus an enabled flag, a selected-pattern
 * index and a continuous-output flag. GetDaqWaveforms packs the enabled patterns' waveforms for
 * one loop number into two two-row sample arrays. GetMaxLength reports the sample length that a
 * caller passes to GetDaqWaveforms so those arrays cover every enabled pattern. SaveToStream
 * writes a <stim_step> block followed by each pattern's own output in index order. ReadFromXml
 * rebuilds the patterns and hands each <stimulator> element to the next pattern in that order.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
	public class StimStep : ICloneable
	{
		/// <summary>
		/// Added to the sample count in GetDaqWaveforms only when ContinuousOutput is false.
		/// </summary>
		public const int StimMargin = 1;

		#region Class data
		StimulatorPattern[] stimulators;

		bool enabled;
		int selectedStimulatorIndex;
		/// <summary>
		/// Kept so that Clone can build a step with the same value.
		/// </summary>
		readonly int nStimSteps;
		bool continuousOutput;
		#endregion

		#region Constructors
		public StimStep(int nStimSteps)
		{
			// Indices 0 and 2 pass true to the StimulatorPattern constructor, and 1 and 3 pass
			// false; ReadFromXml repeats this.
			stimulators = new StimulatorPattern[4];
			for (int i = 0; i < 4; ++i) {
				stimulators[i] = new StimulatorPattern(i % 2 == 0);
			}

			this.nStimSteps = nStimSteps;
		}
		#endregion

		#region Public methods
		public object Clone()
		{
			StimStep result = new StimStep(nStimSteps);
			for (int i = 0; i < 4; ++i) {
				result.stimulators[i] = (StimulatorPattern)stimulators[i].Clone();
			}
			result.enabled = enabled;
			result.selectedStimulatorIndex = selectedStimulatorIndex;
			result.continuousOutput = continuousOutput;

			return result;
		}

		/// <summary>
		/// Longest Length among enabled patterns, never below 2: no enabled pattern gives 2, and
		/// lengths 50 and 80 give 80.
		/// </summary>
		public int GetMaxLength()
		{
			int maxLength = 0;
			for (int i = 0; i < 4; ++i) {
				if (stimulators[i].Enabled) {
					maxLength = Math.Max(maxLength, stimulators[i].Length);
				}
			}
			if (maxLength < 2)
			{
				maxLength = 2;
			}
			return maxLength;
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// Returns the internal array itself, so writes to it change this step.
		/// </summary>
		public StimulatorPattern[] Stimulators_ref
		{
			get { return stimulators; }
		}
		public StimulatorPattern SelectedStimulator_ref
		{
			get { return stimulators[selectedStimulatorIndex]; }
		}
		public StimulatorPattern GetStimulator_ref(int index)
		{
			if (index < 0 || index >= 4) {
				return null;
			}
			return stimulators[index];
		}

		public int SelectedStimulatorIndex
		{
			get { return selectedStimulatorIndex; }
			// Values outside 0 to 3 are ignored and the previous selection stays, so
			// SelectedStimulator_ref stays in range.
			set
			{
				if (value < 0 || value >= 4) {
					return;
				}
				selectedStimulatorIndex = value;
			}
		}

		public bool ContinuousOutput
		{
			set { continuousOutput = value; }
			get { return continuousOutput; }
		}

		/// <summary>
		/// Fills the DAQ waveforms of all enabled stimulators, two per output array.
		/// </summary>
		public void GetDaqWaveforms(
			out double[,] daqData0,
			out double[,] daqData1,
			int maxStimLength,
			int loopNumber)
		{
			int eachStimLength;
			// Accommodate the "stim end indicator" bit if not outputting continuously
			int nSamples = (ContinuousOutput) ? maxStimLength : maxStimLength + StimMargin;
			// Stimulators 0 and 1 fill rows 0 and 1 of daqData0, and 2 and 3 fill rows 0 and 1 of
			// daqData1; disabled patterns, and samples past a pattern's Length, stay 0.
			// maxStimLength must be at least each enabled pattern's Length: with 100 and
			// ContinuousOutput false, each array is 2 by 101.
			daqData0 = new double[2, nSamples];
			daqData1 = new double[2, nSamples];

			if (stimulators[0].Enabled) {
				eachStimLength = stimulators[0].Length;
				double[] data = stimulators[0].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < eachStimLength; ++i) {
					daqData0[0, i] = data[i];
				}
			}
			if (stimulators[1].Enabled) {
				eachStimLength = stimulators[1].Length;
				double[] data = stimulators[1].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < eachStimLength; ++i) {
					daqData0[1, i] = data[i];
				}
			}
			if (stimulators[2].Enabled) {
				eachStimLength = stimulators[2].Length;
				double[] data = stimulators[2].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < eachStimLength; ++i) {
					daqData1[0, i] = data[i];
				}
			}
			if (stimulators[3].Enabled) {
				eachStimLength = stimulators[3].Length;
				double[] data = stimulators[3].GetIncrementedContinuousDaqWaveform_V(loopNumber);
				for (int i = 0; i < eachStimLength; ++i) {
					daqData1[1, i] = data[i];
				}
			}
		}

		public WaveParams GetWaveParams(int loopNumber, int stimulatorIndex)
		{
			WaveParams waveParams = null;
			// stimulatorIndex must be 0 to 3; a disabled pattern yields null.
			if (stimulators[stimulatorIndex].Enabled) {
				waveParams = stimulators[stimulatorIndex].GetIncrementedWaveParams(loopNumber);
			}
			return waveParams;
		}

		#region I/O
		public void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <stim_step>");
			string xmlTag = "enabled";
			sw.WriteLine(string.Format("                    <{0}>{1}</{0}>", xmlTag, enabled));

			xmlTag = "selected_index";
			sw.WriteLine(string.Format("                    <{0}>{1}</{0}>", xmlTag, selectedStimulatorIndex));

			xmlTag = "continuous_output";
			sw.WriteLine(string.Format("                    <{0}>{1}</{0}>", xmlTag, continuousOutput));

			// Patterns are written in index order, and ReadFromXml relies on that to put each one
			// back in its slot.
			for (int i = 0; i < 4; ++i) {
				stimulators[i].SaveToStream(sw);
			}

			sw.WriteLine("            </stim_step>");
		}

		public void ReadFromXml(XmlTextReader tr)
		{
			int stimIndex = 0;
			// Starts from fresh patterns, so anything absent from the XML does not carry over from
			// earlier values.
			for (int i = 0; i < 4; ++i) {
				stimulators[i] = new StimulatorPattern(i % 2 == 0);
			}

			bool isEnabled = false;
			bool isSelectedIndex = false;
			bool isContinuousOutput = false;
			while (tr.Read()) {
				if (tr.NodeType == XmlNodeType.Element ||
					tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text) {
					if (tr.NodeType == XmlNodeType.Element) {
						if (tr.Name == "enabled") {
							isEnabled = true;
						}
						else if (tr.Name == "selected_index") {
							isSelectedIndex = true;
						}
						else if (tr.Name == "continuous_output") {
							isContinuousOutput = true;
						}
						else if (tr.Name == "stimulator") {
							// Each <stimulator> goes to the next slot, so a fifth one would index
							// past the four-element array.
							stimulators[stimIndex++].ReadFromXml(tr);
						}
					}
					if (tr.NodeType == XmlNodeType.EndElement) {
						if (tr.Name == "enabled") {
							isEnabled = false;
						}
						else if (tr.Name == "selected_index") {
							isSelectedIndex = false;
						}
						else if (tr.Name == "continuous_output") {
							isContinuousOutput = false;
						}
						else if (tr.Name == "stim_step") {
							return;
						}
					}
					if (tr.NodeType == XmlNodeType.Text) {
						if (isEnabled) {
							// Only the exact text True, as bool.ToString writes it, enables the
							// flag; any other text disables it.
							Enabled = (tr.Value == "True");
						}
						if (isSelectedIndex) {
							SelectedStimulatorIndex = Convert.ToInt32(tr.Value);
						}
						if (isContinuousOutput) {
							ContinuousOutput = (tr.Value == "True");
						}
					}
				}
			}
		}
		#endregion
		#endregion
	}
}
