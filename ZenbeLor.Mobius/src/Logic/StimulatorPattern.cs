/*
 * Holds a stimulation waveform as editable segments and turns it, lazily, into a voltage array for
 * the DAQ output. Every edit marks the pattern dirty, and the next read of Length or a waveform
 * property rebuilds the cached array from the segments. The rebuild converts microamps to volts at
 * 200 uA per volt, multiplies by ten when the pattern is variable, and clamps to ±10 V. Per-loop
 * variants apply an amplitude increment to a private copy of the segments and leave the stored
 * pattern untouched. Settings round-trip through a hand-written XML fragment.
 */
using System;
using ZenbeLor.Tools.Diagnostics;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
	public class StimulatorPattern : ICloneable
	{
		private const int    defaultRepetitions = 1; // repeat once

		private WaveParams   waveParams;
		private double[]     daqWaveform_V; // null if unable to compute
		private bool         enabled;
		/// <summary>
		/// Set by every edit to the segments, repetitions or target channel. Readers call
		/// UpdateContinuousWaveform only while it is true, so the cache is rebuilt once per batch
		/// of edits.
		/// </summary>
		private bool         dirty;
		private double       amplitudeIncrement_uA;
		private bool         autoIncrementOn;
		private int          targetChannel;

		/// <summary>
		/// Fixed for each instance; when true, the microamp-to-volt factor is ten times larger, so
		/// the same current reaches ±10 V ten times sooner.
		/// </summary>
		private readonly bool variable = true;
		
		public StimulatorPattern(bool variable)
		{
			this.variable = variable;
			// Starting dirty makes the first read build the waveform.
			waveParams    = new WaveParams(defaultRepetitions, 20000.0);
			dirty         = true;
		}

        /// <summary>
        /// Deep copy: the segments and the cached waveform are cloned, so later edits on either
        /// object don't reach the other.
        /// </summary>
        public  object  Clone()
        {
            StimulatorPattern sp   =  new StimulatorPattern(variable);
            sp.targetChannel       =  this.targetChannel;

            sp.waveParams          =  (WaveParams) waveParams.Clone();
            sp.daqWaveform_V       =  daqWaveform_V == null ? null : (double[]) daqWaveform_V.Clone();
            sp.enabled             =  this.enabled;	
            sp.dirty               =  this.dirty;		
            sp.amplitudeIncrement_uA = this.amplitudeIncrement_uA;		
            sp.autoIncrementOn     =  this.autoIncrementOn;

            return sp;
        }

        /// <summary>
        /// Same copy, except that the new pattern's scaling mode is taken from variableStim instead
        /// of this one.
        /// </summary>
        public  object  Clone(bool variableStim)
        {
            StimulatorPattern sp   =  new StimulatorPattern(variableStim);
            sp.targetChannel       =  this.targetChannel;

            sp.waveParams          =  (WaveParams) waveParams.Clone();
            sp.daqWaveform_V       =  daqWaveform_V == null ? null : (double[]) daqWaveform_V.Clone();
            sp.enabled             =  this.enabled;	
            sp.dirty               =  this.dirty || variableStim != variable;		
            sp.amplitudeIncrement_uA = this.amplitudeIncrement_uA;		
            sp.autoIncrementOn     =  this.autoIncrementOn;

            return sp;
        }

		public bool AutoIncrementOn
		{
			get { return autoIncrementOn; }
			set { autoIncrementOn = value; }
		}
		
		public double AmplitudeIncrement_uA
		{
			get { return amplitudeIncrement_uA; }
			set { amplitudeIncrement_uA = value; }
		}


		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool Variable
		{
			get { return variable; }
		}

		public WaveParams WaveParams_cpy
		{
			get { return (WaveParams) waveParams.Clone(); }
		}


		public void AddSegment(WaveSegment ws)
		{
			waveParams.AddSegment(ws);
			dirty = true;
		}

		public void DeleteSegment(int index)
		{
			waveParams.DeleteSegment(index);
			dirty = true;
			return;
		}

		public void InsertSegment(int index, WaveSegment ws)
		{
			waveParams.InsertSegment(index,ws);
			dirty = true;
			return;
		}

		public void DeleteAllSegments()
		{
			waveParams.DeleteAllSegments();
			dirty = true;
		}

		public void ReplaceSegment(int index, WaveSegment ws)
		{
			waveParams.ReplaceSegment(index, ws);
			dirty = true;
		}

		/// <summary>
		/// Recomputes the cache from the segments. A null waveform from WaveParams leaves the cache
		/// null with dirty cleared, so Length reads 0 until the next edit.
		/// </summary>
		void UpdateContinuousWaveform()
		{
			double[] waveform_uA;

			waveParams.GetContinuousWaveform(	out waveform_uA);
			
			if(waveform_uA == null)
			{
				daqWaveform_V = null;
				dirty = false;
				return;
			}
			int length = waveform_uA.Length;

			// convert from uA to V, also limit to +/- 10V to which DAQ is limited
		
			daqWaveform_V = new double[length];

			for(UInt32 idx=0; idx<length; idx++)
			{
				double insert_uA = waveform_uA[idx];
				// Example: 1000 uA gives 5 V; with variable set, it becomes 50 V and is clamped to
				// 10 V. Every value beyond ±10 V is flattened to the limit.
				double insert_mV = insert_uA/200.0;

                if(variable)
                    insert_mV *= 10.0;

                if(insert_mV < -10.0)
                    daqWaveform_V[idx] = -10.0;
                else if(insert_mV > 10.0)
                    daqWaveform_V[idx] = 10.0;
                else
					daqWaveform_V[idx] = insert_mV;
            }

			dirty = false;
		}

		/// <summary>
		/// Reading Length can rebuild the cache; it is 0 when no waveform could be computed.
		/// </summary>
		public int Length
		{
			get 
			{
				if(dirty)
					UpdateContinuousWaveform();
				if(daqWaveform_V != null)
					return daqWaveform_V.Length;
				else
					return 0;
			}
		}

		/// <summary>
		/// Builds a new array on each call by inverting the volt scaling. Clamped samples don't
		/// come back: a variable pattern at 300 uA becomes 15 V, clamps to 10 V, and reads back as
		/// 200 uA.
		/// </summary>
		public double[] ContinuousWaveform_uA_ref
		{
			get 
			{
				if(dirty)
					UpdateContinuousWaveform();

				if(daqWaveform_V == null)
					return null;

				// Length is read after the dirty check, so it won't trigger a second rebuild.
				int length = Length;
		
				double[] daqWaveform_uA = new double[length];

				for(UInt32 idx=0; idx<length; idx++)
				{
					double insert_V = daqWaveform_V[idx];
					double insert_uA = insert_V*200.0;

                    if(variable)
                        insert_uA /= 10.0;

					daqWaveform_uA[idx] = insert_uA;
				}

				return daqWaveform_uA;
			}
		}

		/// <summary>
		/// The cached array is replaced, not refilled, on the next rebuild, so a caller holding it
		/// keeps the older samples.
		/// </summary>
		public double[] ContinuousDaqWaveform_V_ref
		{
			get 
			{
				if(dirty)
					UpdateContinuousWaveform();

				// returns the actual (NOT cloned) array
				return daqWaveform_V;
			}
		}

		// same as ContinuousDaqWaveform_V_ref
		// but apply offset and uses locally
		// cloned version of WaveParams

		public double[] GetIncrementedContinuousDaqWaveform_V(int loopNumber)
		{
			// local use only
			WaveParams  localWaveParams = (WaveParams)waveParams.Clone();

			double      autoIncAmount;

			// The increment grows linearly from loop 1: with 5 uA per loop, loop 1 adds 0 and loop
			// 3 adds 10 uA. Loops 0 and below add nothing.
			if(autoIncrementOn)
			{
				if(loopNumber <= 0)
					autoIncAmount= 0;
				else
					autoIncAmount= AmplitudeIncrement_uA*(loopNumber-1);
			}
			else
			{
				autoIncAmount= 0;
			}
			
			PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + autoIncAmount);

			// Increments of 2000 uA or more in magnitude are not applied, so the waveform keeps
			// its base amplitudes.
			if(Math.Abs(autoIncAmount) < 2000)
				localWaveParams. IncrementAmplitude(autoIncAmount);
		
			double[] waveform_uA;

			localWaveParams.GetContinuousWaveform(	out waveform_uA);
			
			if(waveform_uA == null)
			{
				return null;
			}
			int length = waveform_uA.Length;

			// convert from uA to V, also limit to +/- 10V to which DAQ is limited
		
			double[] incrementedDaqWaveform_V = new double[length];

			// Same conversion and clamp as UpdateContinuousWaveform, but the result is not cached
			// and does not touch dirty.
			for(UInt32 idx=0; idx<length; idx++)
			{
				double insert_uA = waveform_uA[idx];
				double insert_mV = insert_uA/200.0;

                if(variable)
                    insert_mV *= 10.0;

                if(insert_mV < -10.0)
                    incrementedDaqWaveform_V[idx] = -10.0;
                else if(insert_mV > 10.0)
                    incrementedDaqWaveform_V[idx] = 10.0;
                else
					incrementedDaqWaveform_V[idx] = insert_mV;
            }

		
			return incrementedDaqWaveform_V;
		}
		
		/// <summary>
		/// Returns the incremented segments themselves without converting them, using the same
		/// increment rule and 2000 uA cutoff as GetIncrementedContinuousDaqWaveform_V.
		/// </summary>
		public WaveParams  GetIncrementedWaveParams(int loopNumber)
		{
			// local use only
			WaveParams  localWaveParams = (WaveParams)waveParams.Clone();

			double      autoIncAmount;

			if(autoIncrementOn)
			{
				if(loopNumber <= 0)
					autoIncAmount= 0;
				else
					autoIncAmount= AmplitudeIncrement_uA*(loopNumber-1);
			}
			else
			{
				autoIncAmount= 0;
			}
			
			PDebug.Tag(this, "loopNumber = " + loopNumber + " AutoIncAmount = " + autoIncAmount);

			if(Math.Abs(autoIncAmount) < 2000) // to avoid alot of 0's displayed when stim is off
				localWaveParams. IncrementAmplitude(autoIncAmount);

			return localWaveParams;
		}


		public int Repetitions
		{
			get { return waveParams.Repetitions; }
			set 
			{
				// Zero is accepted; a negative count throws the exception built by PDebug.Ex and
				// leaves the value unchanged.
				if(value < 0)
				{
					throw PDebug.Ex(this, "Invalid number of repetitions");
				}
				else
				{
					waveParams.Repetitions = value;
					dirty = true;
				}
			}
		}

		public int SelectedTargetChannel
		{
			get { return targetChannel; }
			set
			{
				// Channels outside 0 to 63 are silently ignored, keeping the previous target.
				if(value < 0 || value >= 64)
				{
					return;
				}
				else
				{
					targetChannel = value;
					dirty = true;
				}
			}
		}


		/// <summary>
		/// Writes the pattern as a stimulator element whose tags ReadFromXml reads back. Each
		/// segment goes out as its type number, duration and amplitude, separated by spaces.
		/// </summary>
		public  void    SaveToStream(StreamWriter sw)
		{
			sw.WriteLine(string.Format ("            <stimulator>") );

			sw.WriteLine(string.Format ("                    <{0}>{1}</{0}>", "enabled", 					enabled) 	       );
			sw.WriteLine(string.Format ("                    <{0}>{1}</{0}>", "variable", 					variable) 	       );
			sw.WriteLine(string.Format ("                    <{0}>{1}</{0}>", "repetitions", 				Repetitions) 	       );
			sw.WriteLine(string.Format ("                    <{0}>{1}</{0}>", "targetChannel", 	targetChannel)	       );
			sw.WriteLine(string.Format ("                    <{0}>{1}</{0}>", "amplitude_increment_uA", 	amplitudeIncrement_uA) );
			sw.WriteLine(string.Format ("                    <{0}>{1}</{0}>", "auto_increment_on", 		autoIncrementOn) 		       );

			for(int index=0, lim = waveParams.NumSegments; index < lim; index++)
			{
				WaveSegment ws = waveParams.GetSegment_cpy(index);
				sw.WriteLine(string.Format ("                    <{0}>{1} {2} {3}</{0}>", "wave_segment", (int) ws.Type, ws.Duration_ms, ws.Amplitude_uA) 				       );
			}

			sw.WriteLine(string.Format ("            </stimulator>") );
		}


		public  void    ReadFromXml(XmlTextReader tr)		
		{
			// Loading starts from fresh default segments, so segments read from the file replace
			// the current ones rather than adding to them. Scalar fields absent from the XML keep
			// their values.
			waveParams           = new WaveParams (defaultRepetitions, 20000.0);
			dirty                = true;

			bool readingEnabled  =	false;
			bool readingRepetitions =	false;

			bool readingTargetChannel =	false;

			bool readingAmplitudeIncrement_uA =	false;
			bool readingAutoIncrementOn=	false;

			bool readingWaveSegment =	false;

			// Each reading flag is raised by a start tag and lowered by its end tag, so a text
			// node is applied to whichever element is currently open.
			while(tr.Read())
			{
				if(tr.NodeType == XmlNodeType.Element
					||  tr.NodeType == XmlNodeType.EndElement
					||  tr.NodeType == XmlNodeType.Text)
				{
					if(tr.NodeType == XmlNodeType.Element)
					{
						if(tr.Name == "enabled")
						{
							readingEnabled   = true;
							continue;
						}
						if(tr.Name == "repetitions")
						{
							readingRepetitions   = true;
							continue;
						}
						if(tr.Name == "targetChannel")
						{
							readingTargetChannel   = true;
							continue;
						}
						if(tr.Name == "amplitude_increment_uA")
						{
							readingAmplitudeIncrement_uA   = true;
							continue;
						}
						if(tr.Name == "auto_increment_on")
						{
							readingAutoIncrementOn   = true;
							continue;
						}
						if(tr.Name == "wave_segment")
						{
							readingWaveSegment   = true;
							continue;
						}

					}

					if(tr.NodeType == XmlNodeType.EndElement)
					{
						if(tr.Name == "enabled")
						{
							readingEnabled   = false;
							continue;
						}
						if(tr.Name == "repetitions")
						{
							readingRepetitions   = false;
							continue;
						}
						if(tr.Name == "targetChannel")
						{
							readingTargetChannel   = false;
							continue;
						}
						if(tr.Name == "amplitude_increment_uA")
						{
							readingAmplitudeIncrement_uA   = false;
							continue;
						}
						if(tr.Name == "auto_increment_on")
						{
							readingAutoIncrementOn   = false;
							continue;
						}
						if(tr.Name == "wave_segment")
						{
							readingWaveSegment   = false;
							continue;
						}

						if(tr.Name == "stimulator")
						{
							// Stopping at the stimulator end tag leaves the reader positioned for
							// the caller to continue with the surrounding document.
							return;
						}


					}

					if(tr.NodeType == XmlNodeType.Text)
					{
						if(readingEnabled)
						{
							// Matches the bool.ToString output that SaveToStream writes; any other
							// text reads as false.
							Enabled    =  (tr.Value == "True");
						}
						if(readingRepetitions)
						{
							// Goes through the property, so a negative count throws.
							Repetitions    =  Convert.ToInt32(tr.Value);
						}
						if(readingTargetChannel)
						{
							targetChannel    =  Convert.ToInt32(tr.Value);   
						}
						if(readingAmplitudeIncrement_uA)
						{
							AmplitudeIncrement_uA    =  Convert.ToDouble(tr.Value);   
						}
						if(readingAutoIncrementOn)
						{
							AutoIncrementOn    =  Convert.ToBoolean(tr.Value);   
						}
						if(readingWaveSegment)
						{
							string text = tr.Value;
							// Expects three space-separated fields, in the order SaveToStream
							// writes them.
							string[] pieces = text.Split(new char[1]{' '});


							// get data
							WaveSegment.SegmentType asWS__type =  (WaveSegment.SegmentType) Convert.ToInt32(pieces[0]);
							double                  asWS__durationInMs         = Convert.ToDouble(pieces[1]);
							double                  asWS__amplitudeInMicroAmps = Convert.ToDouble(pieces[2]);

							// create WaveSegment
							WaveSegment  asWS  = new WaveSegment(asWS__type, asWS__durationInMs, asWS__amplitudeInMicroAmps);

							// addsegment
							AddSegment(asWS);
						}
					}

				}
			}
		}


	}
}
