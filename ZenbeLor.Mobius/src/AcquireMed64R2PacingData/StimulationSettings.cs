using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64R2PacingData
{
    /// <summary>
    /// Contains information about stimulation
    /// </summary>
    /// 
    public class StimulationSettings : ICloneable
    {
        public const int NumStimSteps = 8;
        private const int nStimulators = 4; // used for making new stimsteps
        private StimStep[] stimSteps; // array because I need to read and write it in an enumerated way

        //+++++++++++++++++++++++++++++++++++++++++++++++++++
        //
        //+++++++++++++++++++++++++++++++++++++++++++++++++++
        public StimulationSettings()
        {
            stimSteps = new StimStep[NumStimSteps];
            for (int i = 0; i < NumStimSteps; i++)
                stimSteps[i] = new StimStep(NumStimSteps);
        }


        /// <summary>
        /// Return the maximum number of timepoints of all stim steps and stimulators
        /// </summary>
        /// <returns></returns>
        public int GetMaxStimLength()
        {
            int maxLen = 0;
            for (int i = 0; i < NumStimSteps; i++)
            {
                maxLen = Math.Max(maxLen, stimSteps[i].GetMaxLength());
            }
            return maxLen;
        }



        /// <summary>
        /// Given the step and stimulator indexes, 
        /// Return: A copy of the waveform data of the xy coordinates
        /// Example
        /// double[] xvals, yvals;
        /// StimulationSettings.GetStimXYVals(out xvals, out yvals, step, stim);        
        /// </summary>
        /// <param name="xVals"></param>
        /// <param name="yVals"></param>
        /// <param name="stepIndex"></param>
        /// <param name="stimulatorIndex"></param>
        public void GetStimXYVals(out double[] xVals, out double[] yVals,
                                   int stepIndex, int stimulatorIndex)
        {
            xVals = null; yVals = null;

            if (stepIndex < 0 || stepIndex >= StimulationSettings.NumStimSteps)
                return;

            StimulatorPattern stim = stimSteps[stepIndex].GetStimulator_ref(stimulatorIndex);
            yVals = stim.ContinuousWaveform_uA_ref; // this is what the graphs need
            if (yVals == null)
            {
                xVals = null;
                return;
            }
            int nYs = yVals.Length;
            // construct the xvalues by making one for each y value and spacing them in time. 
            xVals = new double[nYs];
            double sampPer_ms = 0.05;
            for (int i = 0; i < nYs; i++)
            {
                xVals[i] = i * sampPer_ms;
            }
        }


        /// <summary>
        /// Return a reference to a stim step, given the step index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public StimStep GetStimStep_ref(int index)
        {
            if (index < 0 || index >= NumStimSteps)
                return null;
            return stimSteps[index];
        }


        /// <summary>
        /// Perform a copy of this object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            StimulationSettings ss = new StimulationSettings();
            for (int i = 0; i < NumStimSteps; i++)
                ss.stimSteps[i] = (StimStep)stimSteps[i].Clone();
            return ss;
        }



        /// <summary>
        /// Starting at index prevStepIndex, increment searching for Enabled stepped
        /// Return -1 if none found
        /// </summary>
        /// <param name="prevStepIndex"></param>
        /// <returns></returns>
        private int NextStepIndex(int prevStepIndex)
        {
            int c = 0; // safeguard against infinite loop in unlikely case there are no enabled stim steps
            int k = (prevStepIndex + 1) % NumStimSteps;
            while (c < NumStimSteps)
            {
                PDebug.Tag(this, "k: " + k);
                if (stimSteps[k].Enabled)
                    return k;
                c++;
                k = (k + 1) % NumStimSteps;
            }
            return -1;// didn't find 
        }

        /// <summary>
        /// Check if stepIndex is the last step index (or past the last index, or disabled)
        /// </summary>
        /// <param name="stepIndex">the step index to test</param>
        /// <returns></returns>
        private bool IsLastStepIndex(int stepIndex)
        {
            if (stepIndex == -1) // find if any stim steps exist
                return true; // there isn't any
            if (!stimSteps[stepIndex].Enabled)
                return true; // this stimstep isn't enabled
            // search for enabled stim steps beyond stepIndex
            for (int i = stepIndex + 1; i < NumStimSteps; i++)
            {
                if (stimSteps[i].Enabled)
                    return false;
            }
            return true;
        }


        //++++++++++++++++++++++++++++++++++++++++++++++++++
        // XML File Input/Output
        //++++++++++++++++++++++++++++++++++++++++++++++++++
        #region XML_RW

        /// <summary>
        /// Save all of these settings to a stream. Presently uses XML to structure the document
        /// </summary>
        /// <param name="sw"></param>
        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <stimulation>");
            
            // Save out each StimSteps
            for (int i = 0; i < NumStimSteps; i++)
            {
                stimSteps[i].SaveToStream(sw);
            }
            
            sw.WriteLine("            </stimulation>");
        }

        /// <summary>
        /// Read the settings relating to these items from the stream passed in.
        /// </summary>
        /// <param name="tr"></param>
        public void ReadFromXml(XmlTextReader tr)
        {
            int iStimStep = 0;
            // Clear all contents from the stimsteps arrays
            for (int i = 0; i < StimulationSettings.NumStimSteps; i++)
            {
                 stimSteps[i] = new StimStep(NumStimSteps);
            }
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element && tr.Name == "stim_step") // this is for when I have multiple nodes
                    {
                        stimSteps[iStimStep++].ReadFromXml(tr);
                    }
                    if (tr.NodeType == XmlNodeType.EndElement && tr.Name == "stimulation")
                    {
                        return;
                    }
                }
            }
        }
        #endregion
    }

}
