using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
	/// <summary>
	/// An object that manages a voltage waveform - with regards to repetition
	/// of waveform components, structure of wave components, and  
	/// representation of a continuous multi-component waveform
	/// 03-Nov-2013: Improved/refactored waveform generation/retrieval.
	/// </summary>
    public partial class WaveParams : ICloneable
	{
		private int numRepetitions;
		private WaveSegment[] segments;
		private double samplingFreq_Hz;
        private double duration_ms;
        private double leadIn_ms;

        /// <summary>
        /// Returns a deep copy of the segment located at index.
        /// </summary>
        /// <param name="segmentIndex"></param>
        /// <returns></returns>
        public WaveSegment GetSegment_cpy(int segmentIndex)
        {
            if (segmentIndex < 0 || segmentIndex >= NumSegments)
            {
                return null;
            }
            return (WaveSegment) segments[segmentIndex].Clone();
        }

		/// <summary>
		/// Constructs a new WaveParams object
		/// </summary>
		/// <param name="numRepetitions">Number of times that the list of 
		/// wave components is repeated continuously.</param>
		/// <param name="samplingFreq_Hz">Sampling frequency (Hz)</param>
		public WaveParams(int numRepetitions, double samplingFreq_Hz)
        {
            this.numRepetitions = numRepetitions;
            this.samplingFreq_Hz = samplingFreq_Hz;
            this.segments = null;
        }

        /// <summary>
        /// Creates a deep copy of this WaveParams object
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public object Clone()
        {
            WaveParams cpy = new WaveParams(this.numRepetitions, this.samplingFreq_Hz);
            cpy.duration_ms = this.duration_ms;
            cpy.leadIn_ms = this.leadIn_ms;
            
            if (this.segments == null)
            {
                cpy.segments = null;
                return cpy;
            }
            cpy.segments = new WaveSegment[this.segments.Length];

            for (int i = 0; i < this.segments.Length; i++)
            {
                cpy.segments[i] = (WaveSegment)this.segments[i].Clone();
            }
            return cpy;
        }

        /// <summary>
        /// Gets the duration of a whole waveform, taking into
        /// account repetitions (milliseconds).
        /// </summary>
        public double Duration_ms
        {
            get {return this.duration_ms;}
        }


        public int NumTecellaSegments
        {
            get
            {
                if (segments == null)
                {
                    return 0;
                }

                int numTecellaSegments = 0;
                foreach (WaveSegment wSeg in segments)
                {
                    if (wSeg.Type == WaveSegment.SegmentType.Const)
                    {
                        ++numTecellaSegments;
                        continue;
                    }
                    if (wSeg.Type == WaveSegment.SegmentType.Pulse)
                    {
                        numTecellaSegments += 2;
                    }
                }
                return numTecellaSegments;
            }
        }

        /// <summary>
        /// Access the wave segments array
        /// </summary>
        public WaveSegment[] Segments
        {
            get { return this.segments; }
        }

        /// <summary>
        /// Gets or sets the number of waveform repetitions.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown if the value is seto 0 or negative.</exception>
        public int Repetitions
        {
            get
            {
                return this.numRepetitions;
            }
            set
            {
                if (value < 1)
                {
                    throw PDebug.Ex(this, "Repetitions must be >= 1");
                }
                this.numRepetitions = value;
                UpdateDuration();
            }
        }

        /// <summary>
        /// Gets the number of segments on the segements list.
        /// </summary>
        public int NumSegments
        {
            get 
            {
                if (segments != null)
                {
                    return segments.Length;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the sampling frequency.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown if the value is NaN or la than 1.</exception>
        public double SamplingFreq_Hz
        {
            get { return this.samplingFreq_Hz; }
            set 
            {
				if (double.IsNaN(value))
				{
					throw PDebug.Ex(this, "SamplingFreq_Hz cannot be set to NaN");
				}
				if (value < 1)
				{
					throw PDebug.Ex(this, "SamplingFreq_Hz must be >= 1");
				}

                this.samplingFreq_Hz = value;
                UpdateDuration();
            }
        }
        public double LeadIn_ms
        {
            get { return this.leadIn_ms; }
            set
            {
                if (double.IsNaN(value))
                {
                    throw PDebug.Ex(this, "LeadIn_ms cannot be set to NaN");
                }
                if (value < 0)
                {
                    throw PDebug.Ex(this, "LeadIn_ms must be >= 0");
                }
                this.leadIn_ms = value;
                UpdateDuration();
            }
        }

		#region Public Methods

		#region Dynamic Editing Methods

		/// <summary>
		/// Appends a new segment onto then end of the segments array.
		/// </summary>
		/// <param name="newSegment">The new segment to append.</param>
		public void AppendSegment(WaveSegment newSegment)
		{
			if (this.segments == null)
			{
				this.segments = new WaveSegment[1];
				this.segments[0] = newSegment;
			}
			else
			{
				//Try to avoid IndexOutOfRangeExceptions ...
                WaveSegment[] newSegs = new WaveSegment[this.segments.Length + 1];
                for (int i = 0; i < this.segments.Length; i++)
                {
                    newSegs[i] = this.segments[i];
                }
                newSegs[newSegs.Length - 1] = newSegment;
                this.segments = newSegs;
			}
			UpdateDuration();
		}

		/// <summary>
		/// Inserts a new segment at the specified index - moving all subsequent
		/// elements down towards the end of the array by one element.
		/// </summary>
		/// <param name="index">index to insert the new element</param>
		/// <param name="newSegment">The new segment to insert</param>
		public void InsertSegment(int index, WaveSegment newSegment)
		{
			if (this.segments == null)
			{
				return;
			}
			if (index < 0 || index >= this.segments.Length)
			{
				return;
			}

			Array.Resize(ref this.segments, this.segments.Length+1);

			int i = this.segments.Length - 1;
			while (i > index)
			{
				this.segments[i] = this.segments[--i];
			}

			this.segments[index] = newSegment;
			UpdateDuration();
		}

		/// <summary>
		/// Replaces the specified segment with a new one.
		/// </summary>
		/// <param name="index"> zero-based array index of segment to replace.</param>
		/// <param name="newSegment">the new segment. If null, then nothing is done.</param>
		public void ReplaceSegment(int index, WaveSegment newSegment)
		{
			if (this.segments == null)
			{
				return;
			}
			if (index < 0 || index >= this.segments.Length)
			{
				return;
			}
			if (newSegment == null)
			{
				return;
			}
			this.segments[index] = newSegment;
			UpdateDuration();
		}

		/// <summary>
		/// Removes a segment at the specified index
		/// </summary>
		/// <param name="index">index to delete</param>
		public void DeleteSegment(int index)
		{
			if (this.segments == null)
			{
				return;
			}
			if (index < 0 || index >= this.segments.Length)
			{
				return;
			}
			while ((index + 1) < this.segments.Length)
			{
				this.segments[index] = this.segments[++index];
			}
			Array.Resize(ref this.segments, this.segments.Length - 1);
			UpdateDuration();
		}

        /// <summary>
        /// Deletes all segments
        /// </summary>
        public void DeleteAllSegments()
        {
            this.segments = null;
            UpdateDuration();
        }

		#endregion


		/// <summary>
        /// Create a continuous waveform from all segments for all repititions. Does not include LeadIn_ms.
		/// </summary>
		/// <param name="waveform">(on success) array of continuous waveform data, (on error) null.</param>
		/// <returns>null if success, else string containing reason for failure</returns>
		public string GetContinuousWaveform(out double[] waveform)
		{
			if (segments == null)
			{
				waveform = null;
				return "segments array is null";
			}

			return CreateWave(out waveform);
		}



        /// <summary>
        /// Increments the amplitudes of the different wave components
        /// by specified amount, away from zero.
        /// </summary>
        /// <param name="amplitudeIncrement_uA">
        /// amount to increment each unique wave component by (microamps)
        /// </param>
		public void IncrementAmplitude(double amplitudeIncrement_uA)
		{
            if (segments == null)
            {
                return;
            }

            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i] == null)
                {
                    throw PDebug.Ex(this, string.Format("segments[{0}] is null", i));
                }

                if (segments[i].Amplitude_uA > 0)
                {
                    segments[i].Amplitude_uA += amplitudeIncrement_uA;
                    if (segments[i].Amplitude_uA < 0)
                    {
                        segments[i].Amplitude_uA = 0;
                    }
                }
                else if (segments[i].Amplitude_uA < 0)
                {
                    segments[i].Amplitude_uA -= amplitudeIncrement_uA;
                    if (segments[i].Amplitude_uA > 0)
                    {
                        segments[i].Amplitude_uA = 0;
                    }
                }
            }
		}

		#endregion

		#region Private Methods

        /// <summary>
        /// Compute the the value for the duration property.
        /// </summary>
        /// <exception cref="System.NullReferenceException">Segment in segments array is null.</exception>
        private void UpdateDuration()
        {
            double duration = 0;
            if (this.segments != null) 
            {
                for (int i = 0; i < this.segments.Length; i++)
                {
                    if (this.segments[i] == null)
                    {
                        throw PDebug.Ex(this, string.Format("segments[{0}] is null", i));
                    }
                    duration += this.segments[i].Duration_ms;
                }
                duration *= this.numRepetitions;
            }
            this.duration_ms = Math.Round(this.leadIn_ms + duration, 2);
        }

        /// <summary>
		/// Creates a waveform representing the entire waveform 
		/// </summary>
		/// <param name="wave">The wave array to create</param>
		private string CreateWave(out double[] wave)
		{
		    wave = null;
		    
            string errMsg = CreateZeroArray(out wave);

            if (errMsg != null)
            {
                return errMsg;
            }
            if (wave == null)
            {
                return "wave is null";
            }
            
            double insertStart_ms = 0;
            
            if (leadIn_ms > 0)
            {
           		errMsg = InsertSegment(ref wave, WaveSegment.SegmentType.Const, 0, 0, ref insertStart_ms, leadIn_ms);
                if (errMsg != null)
                {
                    return errMsg;
                }
            }
			
			for (int repeatCounter = (numRepetitions - 1); repeatCounter >= 0; repeatCounter--)
			{
				double lastAmp = 0;
				
				for (uint i = 0; i < segments.Length; i++)
				{
					double currAmp = segments[i].Amplitude_uA;
					double segDur_ms = segments[i].Duration_ms;
					WaveSegment.SegmentType segType = segments[i].Type;

					if (segDur_ms > 0)
					{
					    double startAmp;
						if (segType == WaveSegment.SegmentType.Const)
						{
							startAmp = currAmp;
							errMsg = InsertSegment(ref wave, segType, startAmp, currAmp, ref insertStart_ms, segDur_ms);
						}
						else if (segType == WaveSegment.SegmentType.Ramp)
						{
							startAmp = lastAmp;
							errMsg = InsertSegment(ref wave, segType, startAmp, currAmp, ref insertStart_ms, segDur_ms);
						}
						else if (segType == WaveSegment.SegmentType.Pulse)
						{
							startAmp = currAmp;
							double smallestTimeslice_ms = 1000 / SamplingFreq_Hz;
							int segmentCount = (int) Math.Round(segDur_ms / smallestTimeslice_ms);
							int count1 = segmentCount / 2;
							int count2 = segmentCount - count1;
						    double t1 = (count1 * smallestTimeslice_ms);
						    double t2 = (count2 * smallestTimeslice_ms);
							
							errMsg = InsertSegment(ref wave, segType, startAmp, currAmp, ref insertStart_ms, t1);
							errMsg = InsertSegment(ref wave, segType, -startAmp, -currAmp, ref insertStart_ms, t2);
						}
						else
						{
							return "Invalid waveform segment type";
						}
						if (errMsg != null)
						{
							return errMsg;
						}
					}

					lastAmp = currAmp;
				}
			}
			
			return null;
        }


		/// <summary>
		/// Creates an array full of zeroes with length corresponding to 
		/// the waveform's duration.
		/// </summary>
		/// <param name="wave">The wave array to allocate.</param>
		private string CreateZeroArray(out double[] wave)
		{
			wave = null;
			if (duration_ms <= 0)
            {
                return "duration_ms = " + duration_ms + " out of range";
            }			

            if (samplingFreq_Hz <= 0)
            {
                return "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";
            } 
		
            uint waveDuration_pts = (uint)Math.Ceiling(samplingFreq_Hz / 1000 * duration_ms);
            if (waveDuration_pts == 0)
			{
				return "waveDuration_pts is zero";
			}
			wave = new double[waveDuration_pts];
			return null;
		}


		private string InsertSegment(ref double[] wave, 
                     WaveSegment.SegmentType segType, 
			         double startAmplitude, double endAmplitude, 
			         ref double segmentStart_ms, double segmentDuration_ms)
		{
		    if (wave == null)
		    {
		        return "wave is null";
		    }
            if (segmentStart_ms < 0)
            {
                return "segmentStart_ms < 0";
            }
		    if (segmentDuration_ms <= 0)
            {
                return "segmentDuration_ms <= 0";
            }
		    if (samplingFreq_Hz <= 0)
		    {
		        return "samplingFreq_Hz <= 0";
		    }

			const float MS = 1000;
		    long len = wave.Length;
			double samples_per_ms = samplingFreq_Hz / MS;

			long startI = (long)Math.Floor(segmentStart_ms * samples_per_ms);
			long endI = (long)(Math.Floor((segmentStart_ms + segmentDuration_ms) * samples_per_ms)) - 1;

			if (endI < 0)
				endI = 0;
			
			if (endI > len)
			{
				return "inserted segment exceeds length of wave";
			}

			long newEndI = endI + 1;
			double newMS_per_sample = (1 / samples_per_ms);
			double nextSegmentStart_ms = (newEndI * newMS_per_sample); 
			segmentStart_ms = nextSegmentStart_ms;
			
			long i = startI;     // loop index
			long endIndex = endI;
			double yi = startAmplitude;
			double yf = endAmplitude;
            int x = 0;
			for (; i < (int)endIndex; i++)
		    {
                x = (int)(i - startI);

		        if (segType == WaveSegment.SegmentType.Ramp)
		        {
                    wave[i] = YValueFromSlope(x, yf, yi, (int)endIndex, (int)startI);
		        }
		        else
		        {
		            wave[i] = yf;
		        }
		    }
            for (int j = (int)endIndex; j < wave.Length; j++)
            {
                wave[j] = yf;
            }

            if (wave == null)
		    {
		        return "wave is null";
		    }

			return null;
		}


        /// <summary>
        /// Calculates the y value of a slope at given x coordinate.
        /// </summary>
        /// <param name="x">The provided x value.</param>
        /// <param name="yf">final y coordinate.</param>
        /// <param name="yi">initial y coordinate.</param>
        /// <param name="xf">final x coordinate</param>
        /// <param name="xi">initial x coordinate</param>
        /// <returns>the computed y value.</returns>
        double YValueFromSlope(int x, double yf, double yi, double xf, double xi)
        {
            double m = (xf - xi == 0) ? 0 : (yf - yi) / (xf - xi);

            return yi + (x * m);
        }

		#endregion

        /// <summary>
        /// Repeats the pulse the designated number of times
        /// </summary>
        /// <param name="reps"></param>
        public void AppendRepeatPulses(int reps)
        {
            if (reps < 1)
            {
                reps = 0;
            }
            else
            {
                reps -= 1;
            }

            for (int i = 0; i < reps; i++)
            {
                AppendSegment(segments[0].Clone() as WaveSegment);
                AppendSegment(segments[1].Clone() as WaveSegment);
                AppendSegment(segments[2].Clone() as WaveSegment);
            }
        }

        public void AppendLastPulse(double duration_ms)
        {
            if (duration_ms == 0)
            {
                PDebug.Tag("In WaveParams.AppendlastPulse: Cannot have 0 duration for last pulse interval");
                duration_ms = 1;
            }

            WaveSegment seg0 = (segments[0].Clone()) as WaveSegment;
            seg0.Duration_ms = duration_ms;
            AppendSegment(seg0);
            AppendSegment(segments[1].Clone() as WaveSegment);
            AppendSegment(segments[2].Clone() as WaveSegment);
        }
    }
}
