/*
 * Keeps a fixed set of NumStimSteps stimulation steps, each a StimStep created with NumStimSteps
 * as its constructor argument. It exposes the steps by index, reports the largest step length,
 * builds x/y arrays for plotting one stimulator's waveform, and clones all steps deeply. It also
 * writes and reads the steps as a stimulation XML element. Two private helpers search the steps
 * for the next enabled one and test whether a step is the last enabled one.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
    public class StimulationSettings : ICloneable
    {
        private const int nStimulators = 4;
        public const int NumStimSteps = 8;

        /// <summary>
        /// Holds exactly NumStimSteps entries. The constructor and ReadFromXml fill every slot, so
        /// no slot is null afterwards.
        /// </summary>
        private StimStep[] stimSteps;

        public StimulationSettings()
        {
            this.stimSteps = new StimStep[NumStimSteps];
            for (int i = 0; i < NumStimSteps; ++i)
            {
                this.stimSteps[i] = new StimStep(NumStimSteps);
            }
        }

        /// <summary>
        /// Starts at 0 and keeps the largest StimStep.GetMaxLength result, so it returns 0 only if
        /// every step reports 0 or less.
        /// </summary>
        public int GetMaxStimLength()
        {
            int retVal = 0;
            for (int i = 0; i < NumStimSteps; ++i)
            {
                retVal = Math.Max(retVal, stimSteps[i].GetMaxLength());
            }
            return retVal;
        }

        /// <summary>
        /// An out-of-range step index returns two nulls. The y values come from the pattern's
        /// ContinuousWaveform_uA_ref, and the x values count up in 0.05 increments, e.g. four
        /// samples give 0, 0.05, 0.1 and 0.15.
        /// </summary>
        public void GetStimXYVals(out double[] xVals, out double[] yVals, int stepIndex, int stimulatorIndex)
        {
            xVals = null;
            yVals = null;
            if (stepIndex < 0 || stepIndex >= NumStimSteps)
            {
                return;
            }

            StimulatorPattern sp = this.stimSteps[stepIndex].GetStimulator_ref(stimulatorIndex);
            yVals = sp.ContinuousWaveform_uA_ref;

            if (yVals == null)
            {
                xVals = null;
                return;
            }

            int len = yVals.Length;
            xVals = new double[len];

            double dt = 0.05;

            for(int i = 0; i < len; ++i)
            {
                xVals[i] = i * dt;
            }
        }

        /// <summary>
        /// Returns the stored step itself, not a copy, so changes made through it alter these
        /// settings. Out-of-range indices give null.
        /// </summary>
        public StimStep GetStimStep_ref(int index)
        {
            if (index < 0 || index >= NumStimSteps)
            {
                return null;
            }

            return this.stimSteps[index];
        }

        public object Clone()
        {
            StimulationSettings retVal = new StimulationSettings();
            for (int i = 0; i < NumStimSteps; i++)
                retVal.stimSteps[i] = (StimStep)this.stimSteps[i].Clone();

            return retVal;
        }

        /// <summary>
        /// Searches circularly, starting just after prevStepIndex and checking at most NumStimSteps
        /// slots. For example, with only steps 0 and 3 enabled and prevStepIndex 6, slot 7 is
        /// checked and then 0 is returned. Passing -1 starts the search at slot 0, and -1 is
        /// returned when nothing is enabled.
        /// </summary>
        private int NextStepIndex(int prevStepIndex)
        {
            int step = 0;
            int k = (prevStepIndex + 1) % NumStimSteps;

            while (step < NumStimSteps)
            {
                PDebug.Tag(this, "k: " + k);
                if (stimSteps[k].Enabled)
                {
                    return k;
                }

                ++step;
                k = (k + 1) % NumStimSteps;
            }

            return -1;
        }

        /// <summary>
        /// With steps 1 and 4 enabled, step 1 gives false and step 4 gives true. A disabled step or
        /// -1 also counts as last.
        /// </summary>
        private bool IsLastStepIndex(int stepIndex)
        {
            if (stepIndex == -1) // -1 means no enabled step
            {
                return true;
            }

            if (!stimSteps[stepIndex].Enabled)
            {
                return true;
            }

            for (int i = stepIndex + 1; i < NumStimSteps; ++i)
            {
                if (stimSteps[i].Enabled)
                {
                    return false;
                }
            }

            return true;
        }

        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <stimulation>");

            for (int i = 0; i < NumStimSteps; ++i)
            {
                this.stimSteps[i].SaveToStream(sw);
            }

            sw.WriteLine("            </stimulation>");
        }

        /// <summary>
        /// Every slot is reset first, so steps missing from the XML come back as fresh defaults
        /// rather than keeping old values.
        /// </summary>
        public void ReadFromXml(XmlTextReader tr)
        {
            int stepIndex = 0;
            for (int i = 0; i < NumStimSteps; ++i)
            {
                this.stimSteps[i] = new StimStep(NumStimSteps);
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
                            // Steps are filled in document order from slot 0, so the element may
                            // hold at most NumStimSteps stim_step children.
                            this.stimSteps[stepIndex++].ReadFromXml(tr);
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "stimulation")
                        {
                            return;
                        }
                    }
                }
            }
        }
    }

}
