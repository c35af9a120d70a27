/*
 * Holds a fixed set of eight stimulation steps and gives indexed access to them, with out-of-range
 * indexes returning null. Its Clone copies each step through StimStep.Clone. It reports the
 * longest step length and builds plot arrays for one stimulator. It writes itself as a stimulation
 * element and reads back stim_step elements in file order.
 */
using System;
using System.Xml;
using System.IO;

using ZenbeLor.Mobius.Nodes;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64Data
{
	public class StimulationSettings : ICloneable
	{
		public const int NumStimSteps = 8;
		private const int nStimulators = 4;
		private StimStep[] stimSteps;

		public StimulationSettings()
		{
			stimSteps = new StimStep[NumStimSteps];
			for (int i = 0; i < NumStimSteps; i++)
			{
				stimSteps[i] = new StimStep(NumStimSteps);
			}
		}

		/// <summary>
		/// Each StimStep.GetMaxLength returns at least 2, so this result is also at least 2.
		/// </summary>
		public int GetMaxStimLength()
		{
			int maxLength = 0;
			for (int i = 0; i < NumStimSteps; i++)
			{
				maxLength = Math.Max(maxLength, stimSteps[i].GetMaxLength());
			}
			return maxLength;
		}

		public void GetStimXYVals( out double[] xVals, out double[] yVals, int stepIndex, int stimulatorIndex )
		{
			xVals = null;
			yVals = null;
			if ((stepIndex < 0) || (stepIndex >= NumStimSteps))
			{
				return;
			}
			StimulatorPattern sp = stimSteps[stepIndex].GetStimulator_ref(stimulatorIndex);
			// The values are the pattern's waveform converted back to uA in a new array, or null
			// when the pattern has no waveform.
			yVals = sp.ContinuousWaveform_uA_ref;
			if (yVals == null)
			{
				xVals = null;
				return;
			}
			int count = yVals.Length;
			xVals = new double[count];
			// Samples are spaced 0.05 ms apart, so four samples give x values 0, 0.05, 0.1 and
			// 0.15.
			double sampPeriod_ms = 0.05;
			for (int i=0; i<count; i++)
			{
				xVals[ i ] = i * sampPeriod_ms;
			}
		}

		public StimStep GetStimStep_ref(int index)
		{
			if ((index < 0) || (index >= NumStimSteps))
			{
				return null;
			}
			return stimSteps[index];
		}

		public object Clone()
		{
			StimulationSettings ss = new StimulationSettings();
			for (int i = 0; i < NumStimSteps; i++)
				ss.stimSteps[i] = (StimStep)stimSteps[i].Clone();
			return ss;
		}

		/// <summary>
		/// Scans forward from the step after prevStepIndex and wraps around, checking at most eight
		/// steps. With prevStepIndex 2 and only step 2 enabled, it checks 3 through 7, then 0, 1
		/// and 2, and returns 2. It returns -1 when no step is enabled.
		/// </summary>
		private int NextStepIndex(int prevStepIndex)
		{
			int kount = 0;
			int k = (prevStepIndex + 1) % NumStimSteps;
			while (kount < NumStimSteps)
			{
				PDebug.Tag(this, "k: " + k);
				if (stimSteps[k].Enabled)
				{
					return k;
				}
				else
				{
					kount++;
					k = (k + 1) % NumStimSteps;
				}
			}
			return -1;
		}

		/// <summary>
		/// Unlike NextStepIndex, this scan does not wrap. A later enabled step makes the result
		/// false.
		/// </summary>
		private bool IsLastStepIndex(int stepIndex)
		{
			if (stepIndex == -1)
			{ // no steps
				return true;
			}
			else if (!(stimSteps[stepIndex].Enabled))
			{ // invalid step
				return true;
			}
			else
			{ // valid step
				for (int i = stepIndex + 1; i < NumStimSteps; i++)
				{
					if (stimSteps[i].Enabled)
						return false;
				}
				return true;
			}
		}

		#region Load and save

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
			// Every slot is reset to a default step first, so a file with fewer than eight
			// stim_step elements leaves the remaining steps at their defaults.
			int cur_step = 0;
			for (int i = 0; i < NumStimSteps; i++)
			{
				stimSteps[i] = new StimStep(NumStimSteps);
			}
			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element ||
					tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text)
				{
					switch (tr.NodeType)
					{
						case XmlNodeType.Element:
							if (tr.Name == "stim_step")
							{
								stimSteps[cur_step++].ReadFromXml(tr);
							}
							break;
						case XmlNodeType.EndElement:
							if (tr.Name == "stimulation")
								return;
							break;
						default:
							break;
					}
				}
			}
		}
		#endregion
	}
}
