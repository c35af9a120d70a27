/*
 * One step of the stimulation cart: four stimulator patterns (the two pairs of the amplifier's
 * stimulators), an enable flag and the selected stimulator; saved inside <stim_step>.
 */
using System;
using System.Xml;
using System.IO;

namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
    /// <summary>
    /// Keeps four stimulator patterns in a fixed array that the constructor, Clone and ReadFromXml
    /// always fill with four entries; GetDaqWaveforms sends patterns 0 and 1 to the first DAQ array
    /// and 2 and 3 to the second.
    /// </summary>
    public class StimStep : ICloneable
    {
        /// <summary>
        /// Added to the width of each DAQ array in GetDaqWaveforms only when ContinuousOutput is
        /// false, e.g. maxStimLength 100 gives 101 columns.
        /// </summary>
        public const int StimMargin = 1; // extra time to account for soft triggering

        private StimulatorPattern[] stimulators;
        private bool enabled;
        private int selectedStimulatorIndex;
        /// <summary>
        /// Used only to build the new step inside Clone, so a copy carries the same value.
        /// </summary>
        readonly private int nStimSteps;

        bool continuousOutput;

        public StimStep(int nStimSteps)
        {
            stimulators = new StimulatorPattern[4];
            for (int i = 0; i < 4; i++)
            {
                // Even indices (0 and 2) are built with variable set and odd ones without, so each
                // DAQ array gets one of each; ReadFromXml repeats this layout.
                stimulators[i] = new StimulatorPattern(i % 2 == 0);
            }
            this.nStimSteps = nStimSteps;
        }

        /// <summary>
        /// Deep copy: the patterns the constructor made are replaced by clones of this step's
        /// patterns, so editing the copy's segments or flags leaves this step unchanged.
        /// </summary>
        public object Clone()
        {
            StimStep clone = new StimStep(nStimSteps);
            for (int i = 0; i < 4; i++)
            {
                clone.stimulators[i] = (StimulatorPattern)this.stimulators[i].Clone();
            }
            clone.enabled = enabled;
            clone.selectedStimulatorIndex = selectedStimulatorIndex;
            clone.continuousOutput = continuousOutput;
            return clone;
        }

        /// <summary>
        /// Takes the longest Length among enabled patterns only, so a long disabled pattern is
        /// ignored, and raises the result to 2; e.g. enabled lengths 0 and 1 beside a disabled
        /// 500-sample pattern give 2.
        /// </summary>
        public int GetMaxLength()
        {
            int maxLength = 0;
            for (int i = 0; i < 4; i++)
            {
                if (stimulators[i].Enabled)
                {
                    maxLength = Math.Max(maxLength, stimulators[i].Length);
                }
            }
            if (maxLength < 2)
            {
                maxLength = 2; // minimum length for DAQ
            }

            return maxLength;
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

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
            // Returns null instead of throwing outside 0 to 3, so callers must check before using
            // the result.
            if (index < 0 || index >= 4)
            {
                return null;
            }
            return stimulators[index];
        }

        public int SelectedStimulatorIndex
        {
            get { return selectedStimulatorIndex; }
            set
            {
                // An out-of-range value is dropped and the old index kept, e.g. setting 7 while it
                // is 2 leaves 2; ReadFromXml relies on this for bad saved values.
                if (value < 0 || value >= 4)
                {
                    return;
                }
                selectedStimulatorIndex = value;
            }
        }

        public bool ContinuousOutput
        {
            get { return continuousOutput; }
            set { continuousOutput = value; }
        }

        /// <summary>
        /// Each row holds one pattern's volts with the amplitude increment for loopNumber applied,
        /// starting at column 0; rows of disabled patterns and columns past a pattern's Length stay
        /// 0. maxStimLength must be at least every enabled pattern's Length, as
        /// StimulationSettings.GetMaxStimLength gives, or the copy runs past the row.
        /// </summary>
        public void GetDaqWaveforms(out double[,] daqData0, out double[,] daqData1, int maxStimLength, int loopNumber)
        {

            int actualLength;
            int arrayLength = continuousOutput ? maxStimLength : maxStimLength + StimMargin;
            daqData0 = new double[2, arrayLength];
            daqData1 = new double[2, arrayLength];

            if (stimulators[0].Enabled)
            {
                // When the pattern has no waveform, Length is 0, so the loop never reads
                // actualWave even if it is null.
                actualLength = stimulators[0].Length;
                double[] actualWave = stimulators[0].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < actualLength; i++)
                {
                    daqData0[0, i] = actualWave[i];
                }
            }

            if (stimulators[1].Enabled)
            {
                actualLength = stimulators[1].Length;
                double[] actualWave = stimulators[1].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < actualLength; i++)
                {
                    daqData0[1, i] = actualWave[i];
                }
            }
            if (stimulators[2].Enabled)
            {
                actualLength = stimulators[2].Length;
                double[] actualWave = stimulators[2].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < actualLength; i++)
                {
                    daqData1[0, i] = actualWave[i];
                }

            }
            if (stimulators[3].Enabled)
            {
                actualLength = stimulators[3].Length;
                double[] actualWave = stimulators[3].GetIncrementedContinuousDaqWaveform_V(loopNumber);
                for (int i = 0; i < actualLength; i++)
                {
                    daqData1[1, i] = actualWave[i];
                }
            }
        }

        /// <summary>
        /// Returns null for a disabled pattern, otherwise a copy of its parameters raised by
        /// AmplitudeIncrement_uA times loopNumber when auto increment is on, so loop 0 gives the
        /// saved amplitudes; stimulatorIndex must be 0 to 3.
        /// </summary>
        public WaveParams GetWaveParams(int loopNumber, int stimulatorIndex)
        {
            WaveParams wp = null;
            if (stimulators[stimulatorIndex].Enabled)
            {
                wp = stimulators[stimulatorIndex].GetIncrementedWaveParams(loopNumber);
            }
            return wp;
        }


        /// <summary>
        /// The four stimulators are written in index order after the flags, and ReadFromXml fills
        /// them in the order met, so each returns to its index; booleans come out of bool.ToString
        /// as True or False.
        /// </summary>
        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine(@"            <stim_step>");

            string tag = "enabled";
            sw.WriteLine(String.Format(@"                    <{0}>{1}</{0}>", tag, enabled));

            tag = "selected_index";
            sw.WriteLine(String.Format(@"                    <{0}>{1}</{0}>", tag, selectedStimulatorIndex));

            tag = "continuous_output";
            sw.WriteLine(String.Format(@"                    <{0}>{1}</{0}>", tag, continuousOutput));

            for (int i = 0; i < 4; i++)
            {
                stimulators[i].SaveToStream(sw);
            }

            sw.WriteLine(@"            </stim_step>");
        }

        /// <summary>
        /// Expects the reader just past &lt;stim_step&gt; and stops at &lt;/stim_step&gt;. The
        /// open-tag flags send the next text node to the matching property. Each &lt;stimulator&gt;
        /// goes to StimulatorPattern.ReadFromXml, which reads through its own &lt;/stimulator&gt;,
        /// so tags inside it, such as its enabled, are handled there; at most four may appear.
        /// </summary>
        public void ReadFromXml(XmlTextReader tr)
        {
            int numStimulatorsConfigured = 0;
            // we don't want the file to configure outside the limits
            for (int i = 0; i < 4; i++)
            {
                // New objects replace the old ones, so references taken earlier from
                // Stimulators_ref or GetStimulator_ref no longer belong to this step.
                stimulators[i] = new StimulatorPattern(i % 2 == 0);
            }

            bool enabledTag = false;
            bool selectedTag = false;
            bool continuousOutputTag = false;

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "enabled")
                        {
                            enabledTag = true;
                            continue;
                        }
                        else if (tr.Name == "selected_index")
                        {
                            selectedTag = true;
                            continue;
                        }
                        else if (tr.Name == "continuous_output")
                        {
                            continuousOutputTag = true;
                            continue;
                        }
                        else if (tr.Name == "stimulator")
                        {
                            stimulators[numStimulatorsConfigured++].ReadFromXml(tr);
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "enabled")
                        {
                            enabledTag = false;
                            continue;
                        }
                        else if (tr.Name == "selected_index")
                        {
                            selectedTag = false;
                            continue;
                        }
                        else if (tr.Name == "continuous_output")
                        {
                            continuousOutputTag = false;
                            continue;
                        }
                        else if (tr.Name == "stim_step")
                        {
                            // Returning here leaves the reader on </stim_step>, so the caller's
                            // loop goes on to the next step.
                            return;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (enabledTag)
                        {
                            // Only the exact text True enables; anything else, such as true,
                            // disables.
                            Enabled = tr.Value == "True";
                        }
                        if (selectedTag)
                        {
                            // Non-numeric text makes Convert.ToInt32 throw; a number outside 0 to
                            // 3 is ignored by the setter.
                            SelectedStimulatorIndex = Convert.ToInt32(tr.Value);
                        }
                        if (continuousOutputTag)
                        {
                            ContinuousOutput = tr.Value == "True";
                        }
                    }
                }
            }
        }
    }
}
