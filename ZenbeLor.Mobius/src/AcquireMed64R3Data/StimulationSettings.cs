/*
 * Holds the stimulation protocol as a fixed array of StimStep objects, together with well and
 * stimulator counts and two display flags, and gives callers direct references to single steps and
 * their stimulator patterns. Plot data comes from a step's StimulatorPattern, paired with a time
 * axis in milliseconds built at 20000 samples per second. The settings are saved as a
 * <stimulation> XML block: SaveToStream writes the scalar values and then has each step write
 * itself. ReadFromXml rebuilds every step before reading, so a step missing from the stream comes
 * back with default content. Clone fills each slot with that step's own Clone.
 */
using System;
using System.IO;
using System.Xml;
using NationalInstruments.DAQmx;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
    public class StimulationSettings : ICloneable
    {
        private int numChannels;                            // num MED64 channels
        private int numStimSteps;               
        private int numWells;                               // num MED64 wells
        private int numStimulators;                          // num stimulators per well
        private StimStep[] stimSteps;
        private bool stimChannelSelectorVisible = true;
        private bool colorWells = true;

        /// <summary>
        /// Every step is created here with the given counts and 64 targets, so stimSteps holds
        /// numStimSteps non-null entries once construction finishes.
        /// </summary>
        public StimulationSettings(int numChannels, int numStimSteps, int numWells, int numStimulators)
        {
            this.numChannels = numChannels;
            this.numStimSteps = numStimSteps;
            this.numWells = numWells;
            this.numStimulators = numStimulators;
            this.stimSteps = new StimStep[numStimSteps];
            for (int i = 0; i < numStimSteps; i++)
                stimSteps[i] = new StimStep(numStimSteps, numStimulators, 64);
        }

        public object Clone()
        {
            // The new object's freshly built steps are replaced: the array is cloned, and then
            // each slot is overwritten with the corresponding step's Clone instead of the original
            // object.
            StimulationSettings clone = new StimulationSettings(this.numChannels, this.numStimSteps, this.numWells, this.numStimulators);
            clone.stimSteps = (StimStep[]) stimSteps.Clone();
            for (int i = 0; i < stimSteps.Length; i++)
                clone.stimSteps[i] = (StimStep) stimSteps[i].Clone();
            clone.stimChannelSelectorVisible = this.stimChannelSelectorVisible;
            clone.numChannels = this.numChannels;
            clone.numStimSteps = this.numStimSteps;
            clone.numWells = this.numWells;
            clone.numStimulators = this.numStimulators;
            clone.colorWells = this.colorWells;
            return clone;
        }

        public int NumStimSteps
        {
            get { return this.numStimSteps; }
            set { this.numStimSteps = value; }
        }


        public int NumWells
        {
            get { return this.numWells; }
            set {
                // Zero, negative and unchanged values are ignored; the step array is not resized
                // here.
                if (value > 0 && value != this.numWells) 
                {
                    this.numWells = value; 
                } 
            }
        }

        /// <summary>
        /// Gives each stimulator of each step a new target list of numTargets entries, all -1, the
        /// value StimulatorPattern uses for an empty target slot. Only the first numStimSteps steps
        /// and the first numStimulators stimulators of each step are touched.
        /// </summary>
        private void ResetTargetChannels(int numTargets)
        {
            for (int i = 0; i < this.numStimSteps; i++)
                for (int j = 0; j < this.numStimulators; j++)
                {
                    stimSteps[i].Stimulators_ref[j].SelectedTargetChannels = new int[numTargets];
                    for (int k = 0; k < numTargets; k++)
                        stimSteps[i].Stimulators_ref[j].SelectedTargetChannels[k] = -1;
                }
        }


        public int NumStimulators
        {
            get { return this.numStimulators; }
            set { this.numStimulators = value; }
        }

        public bool ColorWells
        {
            get { return this.colorWells; }
            set { this.colorWells = value; }
        }

        public bool ChannelSelectorVisible
        {
            get { return this.stimChannelSelectorVisible; }
            set { this.stimChannelSelectorVisible = value; }
        }

        /// <summary>
        /// Returns the largest GetMaxLength over all steps, or 0 when there are no steps.
        /// </summary>
        public int GetMaxStimLength()
        {
            int maxLength = 0;
            for (int i = 0; i < this.numStimSteps; i++)
                maxLength = Math.Max(maxLength, stimSteps[i].GetMaxLength());
            return maxLength;
        }
        
        /// <summary>
        /// Both outputs stay null when stepIndex is outside 0..numStimSteps-1 or the chosen pattern
        /// has no waveform; stimulatorIndex is passed on without a range check.
        /// </summary>
        public void GetStimXYVals(out double[] xVals, out double[] yVals, int stepIndex, int stimulatorIndex)
        {
            xVals = null;
            yVals = null;
            if (stepIndex < 0 || stepIndex >= numStimSteps)
                return;

            StimulatorPattern sp = stimSteps[stepIndex].GetStimulator_ref(stimulatorIndex);
            
            // This is the pattern's cached array itself, not a copy, so writing into yVals changes
            // the stored waveform.
            yVals = sp.ContinuousDaqWaveform_V_ref;
            if (yVals == null)
            {
                xVals = null;
                return;
            }
            int numPoints = yVals.Length;
            xVals = new double[numPoints];
            // Milliseconds per sample at 20000 samples per second is 1000/20000 = 0.05, so three
            // points get x = 0, 0.05 and 0.1.
            double dt = 1000.0 / 20000.0;
            for (int i = 0; i < numPoints; i++)
                xVals[i] = i * dt;
        }

        public StimStep GetStimStep_ref(int index)
        {
            if (index < 0 || index >= numStimSteps)
                return null;
            else
                return stimSteps[index];
        }

        /// <summary>
        /// Searches forward from the step after prevStepIndex, wrapping from index 7 back to 0, and
        /// returns the first enabled step. It returns -1 after checking 8 steps with none enabled.
        /// For example, prevStepIndex 7 and prevStepIndex -1 both start at k = 0. The array must
        /// hold at least 8 steps.
        /// </summary>
        private int NextStepIndex(int prevStepIndex)
        {
            int cnt = 0;
            int k = (prevStepIndex + 1) % 8;
            while (cnt < 8)
            {
                PDebug.Tag(this, "k: " + k);
                if (stimSteps[k].Enabled)
                    return k;
                else
                {
                    cnt++;
                    k = (k + 1) % 8;
                }
            }
            return -1;
        }

        /// <summary>
        /// Treats -1 or a disabled step as the last one; otherwise a step is last only when no
        /// enabled step lies above it and below index 8. With steps 2 and 5 enabled, 2 is not last
        /// and 5 is.
        /// </summary>
        private bool IsLastStepIndex(int stepIndex)
        {
            if (stepIndex == -1)
                return true;

            if (!stimSteps[stepIndex].Enabled)
                return true;

            // check indices above stepIndex
            for (int i = stepIndex + 1; i < 8; i++)
            {
                if (stimSteps[i].Enabled)
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Writes only numWells and the two flags before the steps. The channel, step and
        /// stimulator counts are not written, so ReadFromXml works with the counts this object
        /// already has.
        /// </summary>
        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <stimulation>");

            string elementName = "numWells";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", elementName, this.numWells));
            elementName = "channelSelectorVisible";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", elementName, this.stimChannelSelectorVisible));
            elementName = "colorWells";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", elementName, this.colorWells));
            for (int i = 0; i < numStimSteps; i++)
                stimSteps[i].SaveToStream(sw);

            sw.WriteLine("            </stimulation>");
        }

        /// <summary>
        /// Reads until the closing stimulation tag and leaves the reader on it. Every step is
        /// rebuilt first, and stim_step elements are assigned to steps in document order, so the
        /// stream may hold at most numStimSteps of them.
        /// </summary>
        public void ReadFromXml(XmlTextReader tr)
        {
            int k = 0;
            for (int i = 0; i < numStimSteps; i++)
                stimSteps[i] = new StimStep(numStimSteps, numStimulators, 64);

            while (tr.Read())
            {
                if ((tr.NodeType == XmlNodeType.Element) || (tr.NodeType == XmlNodeType.EndElement) || (tr.NodeType == XmlNodeType.Text))
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "numWells")
                        {
                            // Moves onto the text node, so Value holds the element's content.
                            tr.Read();
                            numWells = Convert.ToInt32(tr.Value);
                        }
                        else if (tr.Name == "channelSelectorVisible")
                        {
                            tr.Read();
                            stimChannelSelectorVisible = Convert.ToBoolean(tr.Value);
                        }
                        else if (tr.Name == "colorWells")
                        {
                            tr.Read();
                            colorWells = Convert.ToBoolean(tr.Value);
                        }
                        else if (tr.Name == "stim_step")
                        {
                            // The step reads its own subtree; k advances only here.
                            stimSteps[k++].ReadFromXml(tr);                           
                        }
                    }

                    if ((tr.NodeType == XmlNodeType.EndElement) && (tr.Name != "numWells") && (tr.Name != "channelSelectorVisible") && (tr.Name != "colorWells") && (tr.Name == "stimulation"))
                        return;
                }                
            }
        }
    }
}
