/*
 * Models the output of one stimulator and groups four of them into a stimulation step.
 * StimulatorPattern keeps its segments, repetitions and appendings in a WaveParams and caches a
 * DAQ voltage waveform built from it. Setters and segment edits mark that cache dirty, and the
 * next read of Length or either waveform property rebuilds it. StimStep owns four patterns, with
 * even positions using the variable ×10 scaling, tracks a selected stimulator, and forwards saving
 * and loading to them. Both types write hand-formatted XML lines and read them back by walking an
 * XmlTextReader with per-element flags until their own closing tag.
 */
using System;
using System.IO;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.AcquireMed64R2PacingData
{
	//-------------------------------------------------------------------------//
	// Data Model
	public class StimulatorPattern : System.ICloneable
	{
		private const int defaultRepetitions = 1;
		private const int defaultAppendings = 1;

		/// <summary>
		/// Source of the waveform; daqWaveform_V is only a cache derived from it.
		/// </summary>
		private WaveParams waveParams;
		/// <summary>
		/// Cached output in volts, clamped to ±10 V; null when WaveParams yields no waveform.
		/// </summary>
		private double[] daqWaveform_V;
		private bool enabled;
		/// <summary>
		/// True when daqWaveform_V may be stale; the constructor starts it true so the first read
		/// builds the cache.
		/// </summary>
		private bool dirty;
		/// <summary>
		/// Multiplied by the loop number in GetIncrementedWaveParams and saved under the
		/// amplitude_increment_uA tag.
		/// </summary>
		private double lastPulseLeadIn_ms; // The amount the amplitude is auto-incremented for every repeat of a stimulus
		private bool lastPulseOn;
		private int targetChannel;

		/// <summary>
		/// Selects the ×10 volt scaling in UpdateContinuousWaveform and the matching /10 when
		/// converting back; readonly, so only a constructor call can set it.
		/// </summary>
		private readonly bool variable = true;

		public StimulatorPattern(bool variable)
		{
			this.variable = variable;
			// Starts with one repetition, one appending and no segments; the 20000.0 argument is
			// passed to WaveParams as given.
			waveParams = new WaveParams(defaultRepetitions, defaultAppendings, 20000.0);
			dirty = true;
		}

		public System.Object Clone()
		{
			StimulatorPattern newStimPattern = new StimulatorPattern(variable);
			newStimPattern.waveParams = (WaveParams)waveParams.Clone();
			// The cached array is copied too, so the clone's cache can be rebuilt without touching
			// this one.
			newStimPattern.daqWaveform_V = daqWaveform_V == null ? null : (double[])daqWaveform_V.Clone();
			newStimPattern.enabled = enabled;
			newStimPattern.dirty = dirty;
			newStimPattern.lastPulseLeadIn_ms = lastPulseLeadIn_ms;
			newStimPattern.lastPulseOn = lastPulseOn;
			newStimPattern.targetChannel = targetChannel;
			return newStimPattern;
		}

		public System.Object Clone(bool variableStim)
		{
			StimulatorPattern newStimPattern = new StimulatorPattern(variableStim);
			newStimPattern.waveParams = (WaveParams)waveParams.Clone();
			newStimPattern.daqWaveform_V = daqWaveform_V == null ? null : (double[])daqWaveform_V.Clone();
			newStimPattern.enabled = enabled;
			// Forces a rebuild when the scaling mode changes, because the copied cache used this
			// instance's factor, e.g. 2.5 V for 50 µA when variable versus 0.25 V when fixed.
			newStimPattern.dirty = dirty || variableStim != variable;
			newStimPattern.lastPulseLeadIn_ms = lastPulseLeadIn_ms;
			newStimPattern.lastPulseOn = lastPulseOn;
			newStimPattern.targetChannel = targetChannel;
			return newStimPattern;
		}

	

		public bool LastPulseOn
		{
			get
			{
				return this.lastPulseOn;
			}
			set
			{
				this.lastPulseOn = value;
				this.dirty = true;
			}
		}

		public double LastPulseLeadIn_ms
		{
			get
			{
				return this.lastPulseLeadIn_ms;
			}
			set
			{
				this.lastPulseLeadIn_ms = value;
				this.dirty = true;
			}
		}

		public bool Enabled
		{
			get { return enabled; }
			// Does not mark dirty: enabling only decides whether StimStep counts this stimulator,
			// not what the waveform contains.
			set { enabled = value; }
		}

		public bool Variable
		{
			get { return variable; }
		}

		public WaveParams WaveParams_cpy
		{
			// Returns a clone, so edits to it never reach this pattern; changes made through
			// WaveParams_ref do not set dirty by themselves.
			get { return (WaveParams)waveParams.Clone(); }
		}

		public WaveParams WaveParams_ref
		{
			get { return waveParams; }
		}

		public void AddSegment(WaveSegment ws)
		{
			// Each segment edit goes to WaveParams and then marks the cache stale, so the next
			// waveform read reflects it.
			this.waveParams.AppendSegment(ws);
			dirty = true;
		}

		public void DeleteSegment(int index)
		{
			this.waveParams.DeleteSegment(index);
			dirty = true;
		}

		public void InsertSegment(int index, WaveSegment ws)
		{
			this.waveParams.InsertSegment(index, ws);
			dirty = true;
		}

		public void DeleteAllSegments()
		{
			this.waveParams.DeleteAllSegments();
			dirty = true;
		}

		public void ReplaceSegment(int index, WaveSegment ws)
		{
			this.waveParams.ReplaceSegment(index, ws);
			dirty = true;
		}

		private void UpdateContinuousWaveform()
		{
			double[] uA; // waveForm of doubles

			// WaveParams builds the microamp samples; a null result clears the cache and still
			// counts as up to date.
			this.waveParams.GetContinuousWaveform(out uA);

			if (uA == null)
			{
				this.daqWaveform_V = null;
				this.dirty = false;
				return;
			}

			int outLength = uA.Length;
			this.daqWaveform_V = new double[outLength];
			// Example: 50 µA gives 0.25 V, which a variable stimulator scales to 2.5 V; 250 µA on
			// a variable stimulator would give 12.5 V and be clamped below.
			for (uint i = 0; i < outLength; ++i)
			{
				// convert from uA  to V on DAQ board. NOTE!!! we can change the mapping from uA to V
				// and the channel board numerbs to 5,6,9 and 10, if we need to balance all
				// the stimulator outputs.  You can also change this for each selected stimulator before 
				// calling SaveDaqData
				double volts = uA[i] / 200.0;

				//New Correction: Multiply by 10 because the new board is 10 V.
				// Now uses new pacing range feom 5 to 20 uAmps
				if (variable)
					volts *= 10;

				// Clamp to ±10 V, so beyond ±200 µA on a variable stimulator, or ±2000 µA on a
				// fixed one, the output saturates.
				if (volts < -10.0)
					this.daqWaveform_V[i] = -10.0;
				else if (volts > 10.0)
					this.daqWaveform_V[i] = 10.0;
				else
					this.daqWaveform_V[i] = volts;
			}
			this.dirty = false;
		}

		public int Length
		{
			get
			{
				// Reading Length can rebuild the cache, so it is more than a field read.
				if (dirty)
					UpdateContinuousWaveform();
				if (daqWaveform_V == null)
					return 0;
				else
					return daqWaveform_V.Length;
			}
		}

		public double[] ContinuousWaveform_uA_ref
		{
			get
			{
				if (dirty)
					UpdateContinuousWaveform();

				if (daqWaveform_V == null)
					return null;
				// Read after the rebuild above, so dirty is already false and this returns
				// daqWaveform_V.Length.
				int iLength = Length;
				double[] d_array = new double[iLength];

				// Reverses the conversion from the clamped volts: 2.5 V on a variable stimulator
				// gives 2.5×200/10 = 50 µA, while a clamped 10 V gives 200 µA whatever amplitude
				// was requested.
				for (uint i = 0; i < iLength; ++i)
				{
					// convert from uA  to V on DAQ board.
					double uAmps = daqWaveform_V[i] * 200.0;

					//new correction
					// Now it uses new pacing range form 5 to 20. Used to be: if (variablePacing) then 0 to 5 volts, otherwise 0 to 2 volts
					d_array[i] = variable ? uAmps / 10.0 : uAmps;
				}
				// A new array is allocated on each call, so callers can keep or modify it without
				// affecting the cache.
				return d_array;
			}
		}

		public double[] ContinuousDaqWaveform_V_ref
		{
			get
			{
				if (dirty)
					UpdateContinuousWaveform();

				// Unlike the microamp property, this hands out the cached array itself, which a
				// later rebuild replaces with a new one.
				return daqWaveform_V;
			}
		}
		/// So this takes the loopnumber and converts the amplitude depending on that number and how much we want it to increase with each iteration of the loop.

		// By passing the loopNumber into this function we can increment the amplitude
		// automatically on each loop.
		public WaveParams GetIncrementedWaveParams(int loopNumber)
		{
			WaveParams iwp;
			iwp = (WaveParams)waveParams.Clone();
			double autoIncAmount;
			// Example: a lead-in of 5 on loop 3 gives an increment of 15; with lastPulseOn false
			// the increment is 0.
			if (this.lastPulseOn)
			{
				//We dont repeat them now we increment and iterate.
				autoIncAmount = this.lastPulseLeadIn_ms * loopNumber;

			}
			else
			{
				autoIncAmount = 0;
			}

			PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + autoIncAmount);

			// Increments of magnitude 2000 or more are skipped, so the clone keeps its base
			// amplitudes; the stored waveParams never changes because only the clone is
			// incremented.
			if (Math.Abs(autoIncAmount) < 2000.0)
				iwp.IncrementAmplitude(autoIncAmount);
			return iwp;
		}

		public WaveParams GetWaveParams()
		{
			return (WaveParams)waveParams.Clone();
		}

		public int Repetitions
		{
			get { return waveParams.Repetitions; }
			set
			{
				// Negative counts throw; zero is accepted.
				if (value < 0)
					throw PDebug.Ex(this, "Invalid number of repetitions");

				waveParams.Repetitions = value;
				dirty = true;
			}
		}

		public int Appendings
		{
			get { return waveParams.Appendings; }
			set
			{
				// Same rule as Repetitions: a negative count throws, zero is accepted.
				if (value < 0)
					throw PDebug.Ex(this, "Invalid number of repetitions");

				waveParams.Appendings = value;
				dirty = true;
			}
		}

		public int SelectedTargetChannel
		{
			get { return this.targetChannel; }
			set
			{
				// Values outside 0–63 are ignored without error, keeping the previous channel.
				if (value < 0 || value >= 64)
					return;
				this.targetChannel = value;
				this.dirty = true;
			}
		}

		public void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <stimulator>");
			// Booleans are written through bool.ToString as True or False, which is the text
			// ReadFromXml compares against.
			sw.WriteLine("                    <{0}>{1}</{0}>", "enabled", enabled);
			sw.WriteLine("                    <{0}>{1}</{0}>", "variable", Variable);
			sw.WriteLine("                    <{0}>{1}</{0}>", "repetitions", Repetitions);
			sw.WriteLine("                    <{0}>{1}</{0}>", "appendings", Appendings);
			sw.WriteLine("                    <{0}>{1}</{0}>", "targetChannel", targetChannel);
			sw.WriteLine("                    <{0}>{1}</{0}>", "amplitude_increment_uA", lastPulseLeadIn_ms);
			sw.WriteLine("                    <{0}>{1}</{0}>", "auto_increment_on", lastPulseOn);

			int segments = waveParams.NumSegments;
			for (int i = 0; i < segments; ++i)
			{
				WaveSegment ws = waveParams.GetSegment_cpy(i);
				// One element per segment holding the numeric type, duration and amplitude
				// separated by single spaces; ReadFromXml splits on that space.
				sw.WriteLine("                    <{0}>{1} {2} {3}</{0}>", "wave_segment", (int)ws.Type, ws.Duration_ms, ws.Amplitude_uA);
			}
			sw.WriteLine("            </stimulator>");
		}

		public void ReadFromXml(XmlTextReader tr)
		{
			// Loading starts from a fresh WaveParams, so the segments read below replace the
			// existing ones instead of adding to them.
			waveParams = new WaveParams(defaultRepetitions, defaultAppendings, 20000.0);
			dirty = true;

			bool reading_enabled = false;
			bool reading_repetitions = false;
			bool reading_appendings = false;
			bool reading_incAmpOn = false;
			bool reading_incAmpVal = false;
			bool reading_wave = false;
			bool reading_targetChannel = false;
			// Start tags raise a flag, end tags clear it, and each text node is applied to
			// whichever flags are set; the loop ends at the stimulator end tag, leaving the reader
			// there for the caller.
			while (tr.Read())
			{
				switch (tr.NodeType)
				{
					case XmlNodeType.Element:
						// No branch matches the saved variable element, so that flag keeps the
						// value passed to the constructor.
						if (tr.Name == "enabled")
						{
							reading_enabled = true;
						}
						else if (tr.Name == "repetitions")
						{
							reading_repetitions = true;
						}
						else if (tr.Name == "appendings")
						{
							reading_appendings = true;
						}
						else if (tr.Name == "targetChannel")
						{
							reading_targetChannel = true;
						}
						else if (tr.Name == "amplitude_increment_uA")
						{
							reading_incAmpVal = true;
						}
						else if (tr.Name == "auto_increment_on")
						{
							reading_incAmpOn = true;
						}
						else if (tr.Name == "wave_segment")
						{
							reading_wave = true;
						}
						break;
					case XmlNodeType.EndElement:
						if (tr.Name == "enabled")
						{
							reading_enabled = false;
						}
						else if (tr.Name == "repetitions")
						{
							reading_repetitions = false;
						}
						else if (tr.Name == "appendings")
						{
							reading_appendings = false;
						}
						else if (tr.Name == "targetChannel")
						{
							reading_targetChannel = false;
						}
						else if (tr.Name == "amplitude_increment_uA")
						{
							reading_incAmpVal = false;
						}
						else if (tr.Name == "auto_increment_on")
						{
							reading_incAmpOn = false;
						}
						else if (tr.Name == "wave_segment")
						{
							reading_wave = false;
						}
						else if (tr.Name == "stimulator")
						{
							return;
						}
						break;
					case XmlNodeType.Text:
						if (reading_enabled)
						{
							// Exact match on True, so lower-case true reads as false, while
							// auto_increment_on goes through Convert.ToBoolean, which ignores
							// case.
							Enabled = (tr.Value == "True");
						}
						if (reading_repetitions)
						{
							Repetitions = defaultRepetitions;
						}
						if (reading_appendings)
						{
							Appendings = Convert.ToInt32(tr.Value);
						}
						if (reading_targetChannel)
						{
							// Writes the field directly, so the 0–63 range check in
							// SelectedTargetChannel does not apply to loaded values.
							this.targetChannel = Convert.ToInt32(tr.Value);
						}
						if (reading_incAmpVal)
						{
							this.LastPulseLeadIn_ms = Convert.ToDouble(tr.Value);
						}
						if (reading_incAmpOn)
						{
							this.LastPulseOn = Convert.ToBoolean(tr.Value);
						}
						if (reading_wave)
						{
							string[] parser;
							// Expects at least three space-separated fields; the WaveSegment
							// constructor then validates the duration and rounds it to two
							// decimals.
							parser = tr.Value.Split(' ');
							WaveSegment.SegmentType type = (WaveSegment.SegmentType)Convert.ToInt32(parser[0]);
							double duration_ms = Convert.ToDouble(parser[1]);
							double amplitude_uA = Convert.ToDouble(parser[2]);
							WaveSegment ws = new WaveSegment(type, duration_ms, amplitude_uA);
							this.AddSegment(ws);
						}
						break;
				}
			}
		}
	}

	//-------------------------------------------------------------------------//
	public class StimStep : System.ICloneable
	{
		public const int StimMargin = 1; // assume this min time between pulses

		/// <summary>
		/// Always four patterns; positions 0 and 2 use variable scaling, 1 and 3 fixed.
		/// </summary>
		private StimulatorPattern[] stimulators;
		private bool enabled;
		private int selectedStimulatorIndex; // 0..3 or Math.Min(numStimSteps-1,3)

		private readonly int nStimSteps;
		private bool continuousOutput;

		public StimStep(int nStimSteps)
		{
			stimulators = new StimulatorPattern[4];
			for (int i = 0; i < 4; ++i)
				stimulators[i] = new StimulatorPattern((i % 2) == 0);
			this.nStimSteps = nStimSteps;
		}

		public System.Object Clone()
		{
			// The new step builds its own four patterns, then replaces them with deep clones,
			// which keep each source pattern's variable flag.
			StimStep newStimStep = new StimStep(nStimSteps);
			for (int i = 0; i < 4; ++i)
				newStimStep.stimulators[i] = (StimulatorPattern)this.stimulators[i].Clone();

			newStimStep.enabled = this.enabled;
			newStimStep.selectedStimulatorIndex = this.selectedStimulatorIndex;
			newStimStep.continuousOutput = this.continuousOutput;
			return newStimStep;
		}

		/// return length of stimulus
		public int GetMaxLength()
		{
			int stimLength = 0;
			// Only enabled stimulators count, and reading Length may rebuild their caches.
			// Example: enabled lengths 100 and 250 give 250; with none enabled, or all empty, the
			// result is raised to 2.
			for (int i = 0; i < 4; ++i)
				if (stimulators[i].Enabled)
					stimLength = Math.Max(stimLength, stimulators[i].Length);

			// Pulse length must be a minimum of two points such that the second point
			// can be the last with a value of zero.
			if (stimLength < 2)
				stimLength = 2;

			return stimLength;
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// Get pattern for all 4 stimulators
		public StimulatorPattern[] Stimulators_ref
		{
			get { return stimulators; }
		}

		/// Get selected stimulator
		public StimulatorPattern SelectedStimulator_ref
		{
			get
			{
				// The setter keeps the index within 0–3, so this lookup stays in range.
				return stimulators[selectedStimulatorIndex];
			}
		}

		/// Get stimulator by index (0..3)
		public StimulatorPattern GetStimulator_ref(int index)
		{
			if ((index < 0) || (index >= 4))
				return null;

			return stimulators[index];
		}

		/// Get/set index of selected stimulator
		public int SelectedStimulatorIndex
		{
			get { return selectedStimulatorIndex; }
			set
			{
				// Out-of-range values are ignored silently, keeping the previous selection.
				if (value < 0 || value >= 4)
					return;

				selectedStimulatorIndex = value;
			}
		}

		/// Continuous data output every sec, 2 sec, etc.?
		public bool ContinuousOutput
		{
			get { return continuousOutput; }
			set { continuousOutput = value; }
		}


		public WaveParams GetWaveParams(int stimulatorIndex)
		{
			WaveParams iwp = null;
			// No bounds check here, so an index outside 0–3 throws IndexOutOfRangeException,
			// unlike GetStimulator_ref which returns null; a disabled stimulator yields null, an
			// enabled one a clone of its WaveParams.
			if (stimulators[stimulatorIndex].Enabled)
			{
				iwp = this.stimulators[stimulatorIndex].GetWaveParams();
			}
			return iwp;
		}


		public void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <stim_step>");
			sw.WriteLine("                    <{0}>{1}</{0}>", "enabled", enabled);
			sw.WriteLine("                    <{0}>{1}</{0}>", "selected_index", selectedStimulatorIndex);
			sw.WriteLine("                    <{0}>{1}</{0}>", "continuous_output", continuousOutput);

			// Stimulators are written in index order, and ReadFromXml fills them back in that same
			// order.
			for (int i = 0; i < 4; i++)
			{
				stimulators[i].SaveToStream(sw);
			}
			sw.WriteLine("            </stim_step>");
		}


		public void ReadFromXml(XmlTextReader tr)
		{
			int stimulatorIndex = 0;
			// create storage for stimulators
			for (int i = 0; i < 4; ++i)
			{
				// Fresh patterns with the constructor's even/odd variable layout, so a loaded step
				// keeps no old segments.
				stimulators[i] = new StimulatorPattern((i % 2) == 0);
			}

			bool reading_enabled = false;
			bool reading_selectedIndex = false;
			bool reading_continuousOutput = false;

			while (tr.Read())
			{
				switch (tr.NodeType)
				{
					case XmlNodeType.Element:
						if (tr.Name == "enabled")
						{
							reading_enabled = true;
						}
						else if (tr.Name == "selected_index")
						{
							reading_selectedIndex = true;
						}
						else if (tr.Name == "continuous_output")
						{
							reading_continuousOutput = true;
						}
						else if (tr.Name == "stimulator")
						{
							// The pattern's own reader consumes everything through its closing
							// tag, so a stimulator's inner enabled element never reaches the flags
							// here; a fifth stimulator element would index past the array and
							// throw.
							stimulators[stimulatorIndex++].ReadFromXml(tr);
						}
						break;
					case XmlNodeType.EndElement:
						if (tr.Name == "enabled")
						{
							reading_enabled = false;
						}
						else if (tr.Name == "selected_index")
						{
							reading_selectedIndex = false;
						}
						else if (tr.Name == "continuous_output")
						{
							reading_continuousOutput = false;
						}
						else if (tr.Name == "stim_step")
						{
							return;
						}
						break;
					case XmlNodeType.Text:
						if (reading_enabled)
						{
							Enabled = (tr.Value == "True");
						}
						if (reading_selectedIndex)
						{
							// Goes through the setter, so a saved index outside 0–3 is ignored.
							SelectedStimulatorIndex = Convert.ToInt32(tr.Value);
						}
						if (reading_continuousOutput)
						{
							ContinuousOutput = (tr.Value == "True");
						}
						break;
				}
			}
		}
	}
}
