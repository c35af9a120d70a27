/*
 * Holds eight stimulation steps and answers lookups over them: the longest stimulus length across
 * steps, x/y plot values for one pattern, and searches for the next enabled step. SaveToStream
 * writes each step inside a <stimulation> block. ReadFromXml rebuilds all steps and fills them in
 * order from consecutive <stim_step> elements.
 */
using System;
using System.IO;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
    public class StimulationSettings : ICloneable
    {
        public const int NumStimSteps = 8;
        const int nStimulators = 4;

        StimStep[] stimSteps;

        public StimulationSettings()
        {
            stimSteps = new StimStep[NumStimSteps];

            for (int i = 0; i < NumStimSteps; ++i)
            {
                stimSteps[i] = new StimStep(NumStimSteps);
            }
        }

        #region access

        public int GetMaxStimLength()
        {
            // Each step reports at least 2, so the result is never below 2, and disabled steps are
            // counted as well.
            int aMaxLength = 0;
            for (int i = 0; i < NumStimSteps; ++i)
            {
                aMaxLength = Math.Max(aMaxLength, stimSteps[i].GetMaxLength());
            }
            return aMaxLength;
        }

        public void GetStimXYVals(out double[] xVals, out double[] yVals, int stepIndex, int stimulatorIndex)
        {
            // A stepIndex out of range returns both outputs as null, and stimulatorIndex must be 0
            // to 3. x values are sample positions spaced 0.05 apart, so 4 samples give 0, 0.05,
            // 0.10 and 0.15; yVals is the array the pattern returns.
            xVals = null;
            yVals = null;
            if ((stepIndex < 0) || (stepIndex >= NumStimSteps)) return;

            StimulatorPattern pattern = stimSteps[stepIndex].GetStimulator_ref(stimulatorIndex);
            yVals = pattern.ContinuousWaveform_uA_ref;
            if (yVals == null)
            {
                xVals = null;
                return;
            }
            int points = yVals.Length;
            xVals = new double[points];

            double ts = 0.05;

            for (int i = 0; i < points; ++i)
            {
                xVals[i] = i * ts;
            }

        }

        public StimStep GetStimStep_ref(int index)
        {
            if ((index < 0) || (index >= NumStimSteps)) return null;
            return stimSteps[index];
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            StimulationSettings aClone = new StimulationSettings();
            // The constructor's fresh steps are replaced by clones of this instance's steps.
            for (int i = 0; i < NumStimSteps; i++)
                aClone.stimSteps[i] = (StimStep)this.stimSteps[i].Clone();
            return aClone;
        }

        #endregion

        #region Sequence Generation

        // returns -1 if none exist
        int NextStepIndex(int prevStepIndex)
        {
            int count = 0;
            // Searches in a circle, starting at the step after prevStepIndex. With steps 2 and 5
            // enabled, 5 checks 6, 7, 0, 1 and 2 and returns 2; -1 starts the search at 0. The
            // eighth check reaches prevStepIndex itself, so a lone enabled step returns itself.
            int k = (prevStepIndex + 1) % NumStimSteps;
            while (count < NumStimSteps)
            {
                PDebug.Tag(this, "k: " + k);
                if (stimSteps[k].Enabled)
                    return k;
                ++count;
                k = (k + 1) % NumStimSteps;
            }
            return -1;
        }


        bool IsLastStepIndex(int stepIndex)
        {
            // Unlike NextStepIndex, this does not wrap around: with steps 2 and 5 enabled, 2 is
            // not last and 5 is, and -1 or a disabled step counts as last.
            if (stepIndex == -1) return true;
            if (!stimSteps[stepIndex].Enabled) return true;

            for (int i = stepIndex + 1; i < NumStimSteps; ++i)
            {
                if (stimSteps[i].Enabled) return false;
            }
            return true;
        }

        #endregion

        #region IO

        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            " + "<stimulation>");
            for (int i = 0; i < NumStimSteps; ++i)
            {
                stimSteps[i].SaveToStream(sw);
            }
            sw.WriteLine("            " + "</stimulation>");
        }

        public void ReadFromXml(XmlTextReader tr)
        {
            int aStimStepIndex = 0;

            // Fresh steps come first, so any step absent from the XML keeps the constructor
            // defaults.
            for (int i = 0; i < NumStimSteps; ++i)
            {
                stimSteps[i] = new StimStep(NumStimSteps);
            }

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {

                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "stim_step")
                        {
                            // Steps fill in document order, so a ninth <stim_step> would index
                            // past the array.
                            stimSteps[aStimStepIndex].ReadFromXml(tr);
                            ++aStimStepIndex;
                        }
                    }

                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "stimulation")
                            return;
                    }
                }
            }
        }


        #endregion
    }
}
