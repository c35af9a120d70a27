/*
 * Describes one stimulus step as four stimulator patterns plus enabled, selected-stimulator and
 * continuous-output flags. GetDaqWaveforms packs the patterns into two two-row DAQ buffers:
 * stimulators 0 and 1 fill the first buffer and 2 and 3 fill the second. GetMaxLength gives a
 * length that fits every enabled pattern, which callers pass back to GetDaqWaveforms as
 * maxStimLength. SaveToStream writes a <stim_step> element, and ReadFromXml reads the same element
 * back, refilling the patterns in index order.
 */
using System;
using System.Xml;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
	public class StimStep : ICloneable 
	{
        public const int StimMargin = 1; // in DAQ samples
        
        /// <summary>
        /// Always four patterns; GetStimulator_ref and the SelectedStimulatorIndex setter keep
        /// every index within 0-3.
        /// </summary>
        private StimulatorPattern[] stimulators = new StimulatorPattern[4];
        private bool enabled = false;
        private int selectedStimulatorIndex = 0;
        /// <summary>
        /// Readonly; Clone passes it to the new step's constructor so that copies keep the same
        /// value.
        /// </summary>
        private readonly int nStimSteps = 0;
        private bool continuousOutput = false;

		public StimStep(int nStimSteps)
		{
            for (int i = 0; i < 4; i++) {
                // Even indices (0 and 2) are constructed with true and odd ones with false;
                // ReadFromXml repeats the same rule when it resets the patterns.
                stimulators[i] = new StimulatorPattern(((i % 2) == 0));
            }
            this.nStimSteps = nStimSteps;
		}
		/// <summary>
		/// Clone a StimStep.
		/// </summary>
		/// <returns>A copy of this StimStep.</returns>
		public object Clone()
		{
			StimStep newStep = new StimStep(nStimSteps);
			// Each pattern is cloned, so a copied step can be edited without changing the
			// original's patterns.
			for (int i=0; i<4; i++)
				newStep.stimulators[i] = (StimulatorPattern)stimulators[i].Clone();

			// Copy settings data
			newStep.enabled = enabled;
			newStep.selectedStimulatorIndex = selectedStimulatorIndex;
		    newStep.continuousOutput = continuousOutput;

			return newStep;
		}
        /// <summary>
        /// Returns the maximum length of all the enabled stimulators.
        /// The result is at least 2, which
        /// avoids the "one-point DAQ error" for stimulators with a single point.
        /// </summary>
        /// <returns></returns>
        public int GetMaxLength()
        {
            // Disabled patterns are ignored. If none is enabled, or the longest has a single
            // point, the result is raised to 2: enabled lengths of 1 and 0 give 2, while lengths
            // of 150 and 80 give 150.
            int maxlength = 0;
            for (int i=0; i<4; i++)
            {
                if (stimulators[i].Enabled)
                    maxlength = Math.Max(maxlength, stimulators[i].Length);
            }
            if (maxlength < 2)
                maxlength = 2;

            return maxlength;
        }

        /// <summary>
        /// Sets the enabled state of this step. 
        /// </summary>
        public bool Enabled 
		{
			get { return enabled; }
			set { enabled = value; }
		}
		/// <summary>
		/// Returns a reference to the array of StimulatorPatterns.
		/// </summary>
		public StimulatorPattern[] Stimulators_ref 
		{
			// This is the internal array itself, so storing into it replaces this step's patterns.
			get { return stimulators; }
		}
		/// <summary>
		/// Returns a reference to the currently selected stimulator pattern.
		/// </summary>
		public StimulatorPattern SelectedStimulator_ref 
		{
			// The index is always 0-3 because the setter rejects anything else.
			get { return stimulators[selectedStimulatorIndex]; }
		}
		/// <summary>
        /// Returns a reference to the stimulator pattern with this index.
		/// </summary>
        /// <returns>null, if index is out of bounds.</returns>
        public StimulatorPattern GetStimulator_ref(int index) 
		{
            if (index < 0 || index >= 4)
				return null;
			else
                return stimulators[index];
		}
		/// <summary>
		/// Get or set the currently selected stimulator index (0-3)
		/// </summary>
		public int SelectedStimulatorIndex 
		{
			get { return selectedStimulatorIndex; }
			set 
			{
                // An out-of-range value is ignored without an error, so setting 5 leaves the
                // earlier selection in place.
                if (value < 0 || value >= 4)
					return;
				else
					selectedStimulatorIndex = value;
			}
		}
		/// <summary>
		/// Sets the output of this step to continuous. OutputMode is
		/// overridden by setting this true. Use for closed-feedback
		/// FeedbackLoop applications.
		/// </summary>
		/// <value></value>
		public bool ContinuousOutput 
		{
			get { return continuousOutput; }
			set { continuousOutput = value; }
		}
		/// <summary>
        /// Get both stimulator channel waveforms in a form suitable for DAQ
		/// </summary>
        /// <param name="maxStimLength">Maximum length of the enabled stimulators.</param>
        /// <param name="daqData0">A [2][maxStimLength+1] double array containing the DAQ data.</param>
        /// <param name="daqData1">A [2][maxStimLength+1] double array containing the DAQ data.</param>
        public void GetDaqWaveforms(out double[,] daqData0, out double[,] daqData1, int maxStimLength, int loopNumber) 
		{
            int stimLength;
            // Non-continuous output adds one spare column. With maxStimLength 100 each buffer has
            // 101 columns; column 100, and every sample a pattern does not fill, stays 0.0 from
            // array creation, so the output ends at zero. Continuous output gets no spare column.
            int maxLength = continuousOutput ? maxStimLength : maxStimLength+1;

			// Construct dual-channel DAQ stimuli
            daqData0 = new double[2, maxLength];
            // In each buffer, row 0 holds the even-indexed stimulator and row 1 the odd-indexed
            // one.
            daqData1 = new double[2, maxLength];

            // loop number of repetitions of a stim step.  Typically used for incrementing stim amplitude for the n-th repetition
            if (stimulators[0].Enabled) 
            {
                // Copies Length samples, so each enabled pattern's Length must not exceed the
                // column count and its waveform must have at least that many points, or the copy
                // throws IndexOutOfRangeException.
                stimLength = stimulators[0].Length;
                double[] ch0 = stimulators[0].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; ++i)
                    daqData0[0, i] = ch0[i];
            }
            if (stimulators[1].Enabled) 
            {
                stimLength = stimulators[1].Length;
                double[] ch0 = stimulators[1].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; ++i)
                    daqData0[1, i] = ch0[i];
            }
            if (stimulators[2].Enabled) 
            {
                stimLength = stimulators[2].Length;
                double[] ch1 = stimulators[2].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; ++i)
                    daqData1[0, i] = ch1[i];
            }
            if (stimulators[3].Enabled) 
            {
                stimLength = stimulators[3].Length;
                double[] ch1 = stimulators[3].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; ++i)
                    daqData1[1, i] = ch1[i];
            }
        }
		/// <summary>
        /// Returns the WaveParams for the specified stimulator with loop incrementation.
		/// </summary>
		/// <param name="stimulatorIndex">A stimulator index [0-3].</param>
        /// <returns>The stimulator parameters.</returns>
        public WaveParams GetWaveParams(int loopNumber, int stimulatorIndex) 
        {
            // Returns null for a disabled stimulator; an index outside 0-3 throws
            // IndexOutOfRangeException because there is no bounds check.
            WaveParams p = null;
            if (stimulators[stimulatorIndex].Enabled)
                p = stimulators[stimulatorIndex].GetIncrementedWaveParams(loopNumber);
            return p;
        }

		#region xml parsing methods

        /// <summary>
        /// Save the Step data to output stream as XML. Note that no header information is written.
		/// </summary>
		public void SaveToStream(StreamWriter sw) 
		{
			sw.WriteLine("            <stim_step>");
            // bool values are written through ToString as "True" or "False", the exact text that
            // ReadFromXml compares against.
            sw.WriteLine("                    <{0}>{1}</{0}>", "enabled", enabled);
            sw.WriteLine("                    <{0}>{1}</{0}>", "selected_index", selectedStimulatorIndex);
            sw.WriteLine("                    <{0}>{1}</{0}>", "continuous_output", continuousOutput);
            // All four patterns are always written in index order, which is the order in which
            // ReadFromXml fills them.
            for (int i=0; i<4; i++) 			
				stimulators[i].SaveToStream(sw);			
			
			sw.WriteLine("            </stim_step>");
		}
        /// <summary>
        /// Parse the next step from an XmlTextReader and clear all existing data.
        /// </summary>
        public void ReadFromXml(XmlTextReader tr) 
        {
            // Counts the <stimulator> elements read so far; a fifth one in a step would throw
            // IndexOutOfRangeException.
            int stimulatorIndex = 0;

            // Clear the stimulator patterns
            for (int i=0; i<4; i++) 
                stimulators[i] = new StimulatorPattern(((i % 2) == 0));

            // Read next step
            bool inEnabled = false, inSelectedIndex = false, inContinuousOutput = false;
            // The flags record whose element text comes next. The loop runs until </stim_step> or
            // the end of the input; unknown elements are skipped. enabled, selected_index and
            // continuous_output keep their prior values when their elements are missing.
            while (tr.Read()) 
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text) 
                {
                    if (tr.NodeType == XmlNodeType.Element) 
					{
                        if (tr.Name == "enabled") 
                            inEnabled = true;                        
                        else if (tr.Name == "selected_index") 
                            inSelectedIndex = true;
                        else if (tr.Name == "continuous_output") 
                            inContinuousOutput = true;
                        else if (tr.Name == "stimulator") 
                            stimulators[stimulatorIndex++].ReadFromXml(tr);                        
                    }
                    if (tr.NodeType == XmlNodeType.EndElement) 
					{
                        if (tr.Name == "enabled") 
                            inEnabled = false;                        
                        else if (tr.Name == "selected_index") 
                            inSelectedIndex = false;
                        else if (tr.Name == "continuous_output") 
                            inContinuousOutput = false;
                        else if (tr.Name == "stim_step") 
                            return; // Done with this step				
                    }
                    if ( tr.NodeType == XmlNodeType.Text) 
					{
                        if (inEnabled) 
                            Enabled = (tr.Value == "True");                        
                        if (inSelectedIndex) 
                            SelectedStimulatorIndex = Convert.ToInt32(tr.Value);					
                        if (inContinuousOutput) 
                            ContinuousOutput = (tr.Value == "True");					
                    }
                }
            }
        }
		#endregion

	}
}
