/*
 * Holds eight stimulation steps of four patterns each and answers questions over them: the longest
 * enabled pattern length, plotting points for one pattern, and which enabled step comes next or
 * last. Saving writes every step in index order inside <stimulation>, and reading resets all steps
 * before handing each <stim_step> to StimStep.ReadFromXml in turn. Clone copies each step through
 * StimStep.Clone, so the copy shares no patterns.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
    public class StimulationSettings : ICloneable
    {
        public const int NumStimSteps = 8;

        const int nStimulators = 4;

        StimStep[] stimSteps;

        public StimulationSettings()
        {
            stimSteps = new StimStep[NumStimSteps];
            for (int i = 0; i < NumStimSteps; i++)
            {
                stimSteps[i] = new StimStep(NumStimSteps);
            }
        }

        /// <summary>
        /// The largest StimStep.GetMaxLength over the eight steps, so at least 2 and wide enough
        /// for every enabled pattern when passed as maxStimLength to StimStep.GetDaqWaveforms.
        /// </summary>
        public int GetMaxStimLength()
        {
            int maxStimLength = 0;
            for (int i = 0; i < NumStimSteps; i++)
            {
                maxStimLength = Math.Max(maxStimLength, stimSteps[i].GetMaxLength());
            }

            return maxStimLength;
        }

        /// <summary>
        /// Both stay null for a bad stepIndex or an empty pattern; sample i sits at i times 0.05,
        /// e.g. four samples give 0, 0.05, 0.10, 0.15. stimulatorIndex must be 0 to 3.
        /// </summary>
        public void GetStimXYVals(out double[] xVals, out double[] yVals, int stepIndex, int stimulatorIndex)
        {
            xVals = null;
            yVals = null;
            if (stepIndex < 0 || stepIndex >= NumStimSteps)
                return;

            StimulatorPattern pattern = stimSteps[stepIndex].GetStimulator_ref(stimulatorIndex);
            yVals = pattern.ContinuousWaveform_uA_ref;
            if (yVals == null)
            {
                xVals = null;
                return;
            }

            int numPoints = yVals.Length;
            xVals = new double[numPoints];
            double sampleInterval = 0.05;
            for (int i = 0; i < numPoints; i++)
            {
                xVals[i] = i * sampleInterval;
            }
        }

        /// <summary>
        /// Returns the live step, not a copy, so changes through it change these settings.
        /// </summary>
        public StimStep GetStimStep_ref(int index)
        {
            if (index < 0 || index >= NumStimSteps)
                return null;

            return stimSteps[index];
        }

        #region ICloneable Members

        public object Clone()
        {
            StimulationSettings temp = new StimulationSettings();
            for (int i = 0; i < NumStimSteps; i++)
                temp.stimSteps[i] = (StimStep)this.stimSteps[i].Clone();
            return temp;
        }

        #endregion

        /// <summary>
        /// Probes forward from prevStepIndex plus one, wrapping 7 to 0, with prevStepIndex itself
        /// checked last. E.g. prev 6 with steps 2 and 6 enabled probes 7, 0, 1, 2 and returns 2;
        /// with only 6 enabled it returns 6.
        /// </summary>
        private int NextStepIndex(int prevStepIndex)
        {
            // wrap around if necessary
            int i = 0;
            int k = (prevStepIndex + 1) % NumStimSteps;
            while (i < NumStimSteps)
            {
                PDebug.Tag(this, "k: " + k);
                if (stimSteps[k].Enabled)
                {
                    return k;
                }
                i++;
                k = (k+1) % NumStimSteps;
            }

            // no step enabled...
            return -1;
        }

        /// <summary>
        /// No wrap: with steps 1 and 4 enabled, 1 gives false, while 4 and the disabled 3 give
        /// true.
        /// </summary>
        bool IsLastStepIndex(int stepIndex)
        {
            if (stepIndex == -1)
                return true;

            // find last enabled step
            if (!stimSteps[stepIndex].Enabled)
                return true;

            for (int i = stepIndex+1; i < NumStimSteps; i++)
            {
                if (stimSteps[i].Enabled == true)
                    return false;
            }

            return true;
        }

        #region I/O Util

        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <stimulation>");
            for (int i = 0; i < NumStimSteps; i++)
            {
                stimSteps[i].SaveToStream(sw);
            }
            sw.WriteLine("            </stimulation>");
        }

        public void ReadFromXml(XmlTextReader tr)
        {
            int stepsFound = 0;

            // need to clear out as loading might not have any steps recorded...
            for (int i = 0; i < NumStimSteps; i++ )
            {
                stimSteps[i] = new StimStep(NumStimSteps);
            }

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    // Each <stim_step> fills the next slot, so at most eight may appear;
                    // StimStep.ReadFromXml reads through </stim_step>, so tags inside a step are
                    // handled there.
                    if (tr.NodeType == XmlNodeType.Element && tr.Name == "stim_step")
                    {
                        stimSteps[stepsFound++].ReadFromXml(tr);
                    }

                    if (tr.NodeType == XmlNodeType.EndElement && tr.Name == "stimulation")
                    {
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
