using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.AcquireMed64Data
{
    /// <summary>
    /// Represents a stimulation step in a stimulation cart
    /// </summary>
    /// <remarks>
    /// A StimStep contains four sets of {period(ms),amplitude(V),polarity} to drive the two pairs of
    /// stimulators on the Intan 32/16 board.  Each pair of stimulators is also enabled and disabled
    /// and there is a master disable.  When a stimulator as added to the set, the first one has a
    /// positive pulse polarity and the second one has a negative pulse polarity.  This is changed via
    /// the polarity bool in StimulatorPattern.
    /// </remarks>
    public class StimStep : ICloneable
    {
        public const int StimMargin = 1; // Extra ms to add to stimulation step data

        StimulatorPattern[] stimulators;  // The actual set of 4 stimulators; half need to be connected to pins in the StimulatorTesting Class
        bool enabled;                     // Step enabled/disabled
        int selectedStimulatorIndex;      // Index of selected stimulator
        readonly int nStimSteps;              // Which step number this is in the cart
        bool continuousOutput;            // Whether the stimulation step is continuously being output
        bool addInvertedPulse;            // Whether to add an inverted pulse after this pulse. Used to cancelout electrode polarization effects

        //------------------------------------------------------ Construction/Destruction

        public StimStep(int nStimSteps)
        {
            stimulators = new StimulatorPattern[4];
            for (int i = 0; i < 4; i++)
                stimulators[i] = new StimulatorPattern(i % 2 == 0);  // i%2: offset the polarity of the second stimulator by one for each pair

            this.nStimSteps = nStimSteps;
        }

        /// <summary>
        /// Clone a StimStep.
        /// </summary>
        /// <returns>Object copy of this instance</returns>
        public object Clone()
        {
            StimStep s = new StimStep(nStimSteps);
            for (int i = 0; i < 4; i++)
                s.stimulators[i] = (StimulatorPattern)stimulators[i].Clone();

            s.enabled = enabled;
            s.selectedStimulatorIndex = selectedStimulatorIndex;
            s.continuousOutput = continuousOutput;
            s.addInvertedPulse = addInvertedPulse;

            return s;
        }

        //------------------------------------------------------ Query/Manipulation

        /// <summary>
        /// Returns the maximum time set in the enabled stimulation pulse steps.
        /// Also ensures that the returned value is at least 2, when the StimStep data is saved 
        /// in the cart, which helps in the cart status logic in Mobius--a value of less than 2
        /// sometimes generates possible problems
        /// </summary>
        public int GetMaxLength()
        {
            int maxLength = 0;
            for (int i = 0; i < 4; i++)
            {
                if (stimulators[i].Enabled)
                    maxLength = Math.Max(maxLength, stimulators[i].Length);
            }
            if (maxLength < 2)
                maxLength = 2;
            return maxLength;
        }

        /// <summary>
        /// Indicates if the stimulation pulse step is enabled/disabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// The array of four stimulator definitions for this step
        /// </summary>
        /// <remarks>Useful for manipulating stimulator definitions in other methods</remarks>
        public StimulatorPattern[] Stimulators_ref
        {
            get
            {
                return stimulators;
            }
        }

        /// <summary>
        /// The currently selected stimulator definition for this step
        /// </summary>
        /// <remarks>Useful for manipulating stimulator definitions in other methods</remarks>
        public StimulatorPattern SelectedStimulator_ref
        {
            get
            {
                return stimulators[selectedStimulatorIndex];
            }
        }

        /// <summary>
        /// Returns the stimulator at the specified index in this step
        /// </summary>
        public StimulatorPattern GetStimulator_ref(int index)
        {
            if (index < 0 || index >= stimulators.Length)
                return null;
            return stimulators[index];
        }

        /// <summary>
        /// What stimulator is currently selected in this step
        /// </summary>
        public int SelectedStimulatorIndex
        {
            get
            {
                return selectedStimulatorIndex;
            }
            set
            {
                if (value < 0 || value >= stimulators.Length)
                    return;
                selectedStimulatorIndex = value;
            }
        }

        /// <summary>
        /// Whether this step is continuously ouput when this field is true. When this field is false
        /// the step is output as a singleton, i.e. output once in a loop, unloop it and stim once.
        /// </summary>
        public bool ContinuousOutput
        {
            get
            {
                return continuousOutput;
            }
            set
            {
                continuousOutput = value;
            }
        }

        public bool AddInvertedPulse
        {
            get
            {
                return addInvertedPulse;
            }
            set
            {
                addInvertedPulse = value;
            }
        }

        /// <summary>
        /// Provide the DAQ waveforms necessary for stimulation to be performed
        /// </summary>
        /// <param name="daqData0">The data for PFI0 and PFI1 output</param>
        /// <param name="daqData1">The data for PFI2 and PFI3 output</param>
        public void GetDaqWaveforms(out double[,] daqData0, out double[,] daqData1, int maxStimLength, int loopNumber)
        {
            int stimLength;

            int length = continuousOutput ? maxStimLength : maxStimLength + StimMargin;
            daqData0 = new double[2, length];
            daqData1 = new double[2, length];

            // StimData0
            if (stimulators[0].Enabled)
            {
                stimLength = stimulators[0].Length;
                double[] doubleWaveform = stimulators[0].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; i++)
                    daqData0[0, i] = doubleWaveform[i];
            }
            if (stimulators[1].Enabled)
            {
                stimLength = stimulators[1].Length;
                double[] doubleWaveform = stimulators[1].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; i++)
                    daqData0[1, i] = doubleWaveform[i];
            }

            // StimData1
            if (stimulators[2].Enabled)
            {
                stimLength = stimulators[2].Length;
                double[] doubleWaveform = stimulators[2].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; i++)
                    daqData1[0, i] = doubleWaveform[i];
            }
            if (stimulators[3].Enabled)
            {
                stimLength = stimulators[3].Length;
                double[] doubleWaveform = stimulators[3].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < stimLength; i++)
                    daqData1[1, i] = doubleWaveform[i];
            }
        }

        public WaveParams GetWaveParams(int loopNumber, int stimulatorIndex)
        {
            WaveParams wp = null;
            if (stimulators[stimulatorIndex].Enabled)
                wp = stimulators[stimulatorIndex].GetIncrementedWaveParams(loopNumber);
            return wp;
        }

        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <stim_step>");
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>", "enabled", enabled));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>", "selected_index", selectedStimulatorIndex));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>", "continuous_output", continuousOutput));
            sw.WriteLine(string.Format("                    <{0}>{1}</{0}>", "addInvertedPulse", addInvertedPulse));
            for (int i = 0; i < 4; i++)
                stimulators[i].SaveToStream(sw);
            sw.WriteLine("            </stim_step>");
        }

        public void ReadFromXml(XmlTextReader tr)
        {
            int stimulatorIndex = 0;
            for (int i = 0; i < 4; i++)
                stimulators[i] = new StimulatorPattern(i % 2 == 0);

            bool isEnabled = false;
            bool isSelIndex = false;
            bool isContOutput = false;
            bool isAddInvertedPulse = false;

            while (tr.Read())
            {
                // State: for an XmlTextReader, there are some relevant nodes types:
                // .Element, .EndElement, .Text
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "enabled") { isEnabled = true; continue; }
                        if (tr.Name == "selected_index") { isSelIndex = true; continue; }
                        if (tr.Name == "continuous_output") { isContOutput = true; continue; }
                        if (tr.Name == "addInvertedPulse") { isAddInvertedPulse = true; continue; }
                        if (tr.Name == "stimulator") { stimulators[stimulatorIndex++].ReadFromXml(tr); }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "enabled") { isEnabled = false; continue; }
                        if (tr.Name == "selected_index") { isSelIndex = false; continue; }
                        if (tr.Name == "continuous_output") { isContOutput = false; continue; }
                        if (tr.Name == "addInvertedPulse") { isAddInvertedPulse = false; continue; }
                        if (tr.Name == "stim_step") { return; }
                    }
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (isEnabled) Enabled = tr.Value == "True";
                        if (isSelIndex) SelectedStimulatorIndex = Convert.ToInt32(tr.Value);
                        if (isContOutput) ContinuousOutput = tr.Value == "True";
                        if (isAddInvertedPulse) addInvertedPulse = tr.Value == "True";

                    }
                }
            }
        }
    }
}
