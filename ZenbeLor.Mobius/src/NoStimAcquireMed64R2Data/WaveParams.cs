using System;

using NUnit.Framework;

using ZenbeLor.Tools.Diagnostics;

#region ZenbeLor.Mobius.NoStimAcquireMed64R2Data
namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
	//-------- WaveParams ------------------------------------------------------------------
	//
	//

    /// <summary>
	///	WaveParams object defines a stimulation waveform
	/// </summary>
    public class WaveParams : ICloneable
    {
		//-------- public methods ------------------------------------------------------------

        //-------- GetSegment_cpy -------------------------------------------------------------

        /// <summary>
        /// Creates a new WaveSegment obj and copies the values from the requested WaveSegment
        /// obtained from the fields in the WaveParams object.
        /// </summary>
        /// <param name="segmentIndex">Index from 0 to NumSegments -1</param>
        /// <returns>A WaveSegment object</returns>
        public WaveSegment GetSegment_cpy(int segmentIndex)
        {
            // Check for valid segmentIndex arg.
            if (segmentIndex < 0 || segmentIndex >= this.NumSegments)
                // segmentIndex is out of bounds, so..
                return null;    // return null to indicate failure.

            // All looks ok, so..
            // return a copy of the requested segment.
            return (WaveSegment) segments[segmentIndex].Clone();
        }

        // end method GetSegment_cpy ------------------------------------


		// constructors ---------------------------------------------------------------------

		//-------- WaveParams ----------------------------------------------------------------
		//
		//

        /// <summary>
		///	constructor
        /// </summary>
        public WaveParams( int numRepetitions, double samplingFreq_Hz )
        {
            this.numRepetitions     = numRepetitions;
            this.samplingFreq_Hz    = samplingFreq_Hz;
            this.segments           = null;
        }
        // End constructor WaveParams  ---------------


        //-------- Clone ----------------------------------------------------------------
		//
        ///	<summary>        
        ///	Performs a deep copy.
        ///	</summary>
        // End method header ============================================================
        public object Clone()
        {
            WaveParams copy = new WaveParams( this.numRepetitions, this.samplingFreq_Hz );

            copy.duration_ms 	= this.duration_ms;
            copy.leadIn_ms      = this.leadIn_ms;

            if( this.segments == null )
            {
                copy.segments = null;
                return copy;
            }
            // End null == this.segments

            copy.segments = new WaveSegment[ this.segments.Length ];
			int nn;
            for( nn = 0; nn < this.segments.Length; nn++ )
                copy.segments[ nn ] = (WaveSegment) this.segments[ nn ].Clone();

            return copy;
        }
		// End method Clone ----------------------------

		#region public properties

		//-------- Duration_ms -----------------------------------------------------------------
		/// <summary>
		/// Total time for whole stimulation period.  Includes repetitions.
		/// </summary>
        public double Duration_ms
		{
			get		{ return duration_ms; }
		}
		// End property Duration_ms -------------------

		/// <summary>
		/// Returns the actual number of segment levels that need to be programmed
		/// into the Tecella.  For example, a pulse takes two Tecella segments.
		/// A ramp or a const take one.
		/// </summary>
        public int NumTecellaSegments
        {
            get
            {
                // Check for a null array.
                if( segments == null )
                    // segments array is null, so..
                    return 0;

                int numTecellaSegments = 0;
                // foreach...
				foreach( WaveSegment wegment in segments )
                {
                    // Check for a const segment type.
					if( wegment.Type == WaveSegment.SegmentType.Const )
                    {
                        // We found a Const segment type, so..
                        // We need one segment in the Tecella for this wave segment.
                        numTecellaSegments++;
                    }
                    else 
                        // Check for a pulse segment type.
						if( wegment.Type == WaveSegment.SegmentType.Pulse )
                    {
                        // We found a pulse wave segment, so..
                        // Tecella requires two segments to define a pulse.
                        numTecellaSegments += 2;
                    }
                    // No else, because we should never get a ramp type.
                    // Also, no error handling if we do eventually see a ramp,
                    // Because we will just assume they know what they are doing.
                }
                // end foreach

                return numTecellaSegments;
            }
        }
        // End property NumTecellaSegments -------------


		/// <summary>
		///	Get the array of wave segments.
		/// </summary>
        public WaveSegment[] Segments
		{
			get		{ return segments; }
		}
		// End property Segments ---------------

		/// <summary>
		///	Gets or sets the number of time the entire wave is repeated.
		/// Must be >= 1.  The default is 1.
		/// </summary>
        public int Repetitions
        {
			 get		{ return numRepetitions; }

			 set 
			 {
				if( value < 1 )
					throw PDebug.Ex( this, "Repetitions must be >= 1" );

				numRepetitions = value;
				UpdateDuration();
			}
		}
		// End property Repetitions -------------

		//-------- NumSegments -------------------
		/// <summary>
		///	Get the number of wave segments in the StimWave.
		/// </summary>
        public int NumSegments
		{
            get 
            {
                if( segments != null )
                    return segments.Length;
                else
                    return 0;
            }
		}
		// End property NumSegments -------------------------

		//-------- SamplingFreq_Hz -----------------------
		/// <summary>
		/// Gets or sets the sampling rate for the stimulation waveform.  Must be >= 1.
		///	Affects the computed duration_ms.
		/// </summary>
        public double SamplingFreq_Hz
		{
			 get		{ return samplingFreq_Hz; }
			 
			 set 
			 {
				if( Double.IsNaN( value ) )
					throw PDebug.Ex( this, "SamplingFreq_Hz cannot be set to NaN" );

				if( value < 1 )
					throw PDebug.Ex( this, "SamplingFreq_Hz must be >= 1" );

				samplingFreq_Hz = value;
				UpdateDuration();
			}
		}
		// End property SamplingFreq_Hz ---------------

		//-------- LeadIn_ms -----------------------
		/// <summary>
		/// Establishes a quiet interval before the stimulus segments are repeated.
		/// LeadIn_ms &gt;= 0.0
		/// </summary>
        public double LeadIn_ms
		{
			 get		{ return leadIn_ms; }
			 
			 set 
			 {
				if( Double.IsNaN( value ) )
					throw PDebug.Ex( this, "LeadIn_ms cannot be set to NaN" );
					
				if( value < 0.0 )
					throw PDebug.Ex( this, "LeadIn_ms must be >= 0" );

				leadIn_ms = value;

				UpdateDuration();
			}
		}
		// End property LeadIn_ms ---------------

		#endregion  public properties

		//-------- public methods -------------------------------------------------------------

		//-------- AppendSegment ------------------
		/// <summary>
		///	Adds an additional segment to the end of the wave.
		/// </summary>
        public void AppendSegment( WaveSegment newSegment )
		{
			if( segments == null )
			{
			    segments = new WaveSegment[ 1 ];
			    segments[ 0 ] = newSegment;
			}
			else
			{
			    WaveSegment [] temp_segments = new WaveSegment[ segments.Length + 1];

			    for( int nn = 0; nn < segments.Length; nn++ )
					temp_segments[ nn ] = segments[ nn ];

				temp_segments[ temp_segments.Length - 1] = newSegment;

			    segments = temp_segments;
			}

			// Update the duration.
            UpdateDuration(); 
		}
		// End method AppendSegment --------------------

		//-------- InsertSegment ------------------
		/// <summary>
		///	Inserts an additional segment at the specified index.
		/// </summary>
        public void InsertSegment( int index, WaveSegment newSegment )
		{
			if(segments == null ||  index < 0 || index >= segments.Length )
				return;

            Array.Resize( ref this.segments, this.segments.Length + 1);

            // Shift the array elements to the end one at a time,
            // starting at the end of the array.
            int last_index = segments.Length - 1;
            while(last_index > index)
            {
                this.segments[last_index] = segments[--last_index];
            }

            // Now add the new element having shifted that segment till
            // space was made at the specified index.
            this.segments[index] = newSegment;

			// Update the duration.
            UpdateDuration(); 
		}
		// End method InsertSegment --------------------

		//=============================================================================
		///	<summary>        
		///	Replaces an existing segment at the specified index.
		///	</summary>
		// End method header ============================================================
        public void ReplaceSegment( int index, WaveSegment newSegment )
		{
			if(segments == null ||  index < 0 || index >= segments.Length || newSegment == null )
				return;

			segments[index] = newSegment;

			UpdateDuration();
		}

		// End method ReplaceSegment --------------------

		//-------- DeleteSegment ------------------
		/// <summary>
		///	Removes an existing segment at the specified index.
		/// </summary>
        public void DeleteSegment( int index )
		{
			if(segments == null ||  index < 0 || index >= segments.Length )
				return;

			while(index + 1 < segments.Length)
			    segments[index] = segments[++index];

		    Array.Resize( ref this.segments, this.segments.Length - 1);

			// Update the duration.
            UpdateDuration(); 
		}
		// End method DeleteSegment --------------------

		//-------- DeleteAllSegments ------------------
		/// <summary>
		///	Removes all segments and sets the the duration to zero.
		/// Leave the samplingFreq_Hz and numRepetitions variables alone.
		/// </summary>
        public void DeleteAllSegments()
		{
			this.segments = null;
			UpdateDuration();
		}
		// End method DeleteAllSegments --------------------

		//-------- GetContinuousWaveform ---------------------
		/// <summary>
		///	Produces a waveform to be interpreted by Merlin.
		/// Returns null if successful.
		/// Returns an error string and sets the waveform array to null.
		///	WARNING:  If this method returns a null error string, the caller should
		///	treat a null for the waveform as meaning that the waveform length
		/// should simply be 0.
		/// </summary>
        public string GetContinuousWaveform( out double[] waveform )
		{
			// Check for a null segments array.
			if( this.segments == null )
			{
			    // The segments array is null, so..
				waveform = null;
                return "segments array is null";
			}

            return CreateWave( out waveform );
		}
		// End method GetContinuousWaveform ------------


		//-------- methods Pulse Train Specific-------------------------------------------

		//-------- IncrementAmplitude -----------------
		/// <summary>
		///	Adds <amplitueIncrement_uA> to the amplitude_uA for each segment.
		/// This method handles the case where the whole waveform is negative.
		/// </summary>
        public void IncrementAmplitude( double amplitudeIncrement_uA )
		{
			// Check for a null segments array.
			if( this.segments == null )
			    // The segments array is null, so..
                return;     // just exit without doing anything.

			for( int nn = 0; nn < this.segments.Length; nn++ )
			{
			    if( this.segments[ nn ] == null )
				    throw PDebug.Ex( this, "segments[" + nn + "] is null" );

			    // Check for a positive amplitude.
			    if( this.segments[ nn ].Amplitude_uA > 0 )
			    {
				    // The amplitude is positive, so..
				    this.segments[ nn ].Amplitude_uA += amplitudeIncrement_uA;

				    // Make sure the new amplitude didn't go negative.
				    if( this.segments[ nn ].Amplitude_uA < 0 )
					    // The new amplitude is negative, so..
					    this.segments[ nn ].Amplitude_uA = 0;  // reset it to zero.
			    }
			    else 
				    // Check for a negative amplitude.
				    if( this.segments[ nn ].Amplitude_uA < 0 )
			    {
				    // The amplitude is negative, so..
				    // NOTE: Use minus signs for negative amplitudes.
				    this.segments[ nn ].Amplitude_uA -= amplitudeIncrement_uA;

				    // Make sure the new amplitude didn't go positive.
				    if( this.segments[ nn ].Amplitude_uA > 0 )
					    // The new amplitude is positive, so..
					    this.segments[ nn ].Amplitude_uA = 0;  // reset it to zero.
			    }
				// End else - negative amplitude
			}
			// End for - loop through the segments
		}
		// End method IncrementAmplitude --------------------


		//-------- private methods ---------------------------------------------

		private void UpdateDuration()
		{
			double new_duration_ms = 0.0;

			// Make sure the segments array exists.
			if( segments != null )
			{
			    // For each segment..
			    for( int nn = 0; nn < segments.Length; nn++ )
			    {
    			    if( segments[ nn ] == null )
					    throw PDebug.Ex( this, "segments[" + nn + "] is null" );

                    new_duration_ms += segments[ nn ].Duration_ms;
			    }

                // Set the total duration to include repetitions.
			    new_duration_ms *= this.numRepetitions;
            }
            // End if - null segments
			
			this.duration_ms = Math.Round( leadIn_ms + new_duration_ms, 2 );
		}
		// End method UpdateDuration ----------------


		//-------- CreateWave -------------------
		///	<summary>        
		///	Generates a waveform that Merlin can send to the Tecella.
		/// Returns null if successful.  Otherwise, it returns an error string
		/// and sets the waveform array to null.</summary>
		// End method header ============================================================
        private string CreateWave( out double[] wave )
		{
			//----- First zero out the returnWaveform array --------.

			wave = null;

			// This method sets the waveform argument to null if it has a problem.
            string errorMessage = CreateZeroArray( out wave );

			// Check for a failure to create the wave array.
            if( errorMessage != null )
				// We had a problem creating the wave array, so..
                return errorMessage;   // return the error message.


            if( wave == null )
				// Oops, their is no wave array.  This should NEVER happen.
				return "wave is null";


			// NOTE: From this point on, we can treat the wave as "TRUE ZERO", because the
			// Merlin will interpret it as such.


			//---- Insert the lead in at the front of the wave array ---------
			double startSegment_ms = 0;

            // See if we need to add a lead in..
            if( this.leadIn_ms > 0)
            {
                errorMessage = InsertSegment
				(
	                ref wave,
	                WaveSegment.SegmentType.Const,
	                0,    // start amplitude
	                0,    // end   amplitude
	                ref startSegment_ms,
	                leadIn_ms
				);

                // See if there was a problem.
                if( errorMessage != null )
                    return errorMessage;    // return the error message.
            }

            // The rest of the method generates the stimulation waveform
            // using the segments and the number of repetitions.

            int repetPtr;

			//= begin loop for repetition =================================
			for( repetPtr = 0; repetPtr < numRepetitions; repetPtr ++ )
            {
                double lastAmplitude = 0;

                //= begin loop through the array of wave segments =========
                for( uint ptr = 0; ptr < segments.Length; ptr++ )
                {
                    double amplitude   	= segments[ ptr ].Amplitude_uA;
                	double duration    	= segments[ ptr ].Duration_ms;
                    WaveSegment.SegmentType    type      = segments[ ptr ].Type;

                    if( duration > 0 )
                    {
						double startAmplitude;

						//----- Make the Const type segment ------
						if( type == WaveSegment.SegmentType.Const )
						{
							startAmplitude = amplitude;

							errorMessage = InsertSegment
							(
								ref wave,
							    type,
							    startAmplitude,
							    amplitude,
							    ref startSegment_ms,
							    duration
							);

						}
						else


						//----- Make the ramp of the desired duration and final amplitude
						if( type == WaveSegment.SegmentType.Ramp )
						{
							startAmplitude = lastAmplitude;

    						// Create the ramp.
    						errorMessage = InsertSegment
							(
						    	ref wave,
						        type,
						        startAmplitude,
    					        amplitude,
    					        ref startSegment_ms,
    					        duration
							);

						}
						else


						//----- Make the pulse node and create the pulse ------
						if( type == WaveSegment.SegmentType.Pulse )
                        {
    						//	 ___     ___
    						//	|   |   |   |  rrr    
    						//	|   |   |   |    rrr
                            //	|   |   |   |      rrr
    						//	|   |   |   |  	   rrr
    						//	|   |   |   |  		 rrr
    						//	|<->|   |   |  		   rrr
    						//	  ^	   \  / 		
    						//	   \------/		

							startAmplitude = amplitude;

							// Get the time length (ms) of a sampling period.
							double samplePeriod_ms = 1000.0 / SamplingFreq_Hz;

							// Figure out how sampling periods (i.e. Merlin stimulator elements) we need.
							int periodDuration_pts = (int) Math.Round( duration / samplePeriod_ms );

							// Allocate half to the positive pulse and half to the negative one.
							int positivePulseDuration_pts  = periodDuration_pts / 2;
							int negativePulseDuration_pts = periodDuration_pts - positivePulseDuration_pts;

							// Make sure that we had enough stimulator elements to represent these amplitudes.
							double positivePulseDuration_ms = positivePulseDuration_pts * samplePeriod_ms;
							double negativePulseDuration_ms = negativePulseDuration_pts * samplePeriod_ms;
							
							// Positive hump of pulse.
							errorMessage = InsertSegment
							(
								ref wave,
							    type,
							    startAmplitude,
							    amplitude,
				        		ref startSegment_ms,
				        		positivePulseDuration_ms
							);

							// Negative hump of pulse.
							errorMessage = InsertSegment
							(
								ref wave,
							    type,
							    -startAmplitude,
							    -amplitude,
				        		ref startSegment_ms,
				        		negativePulseDuration_ms
							);
						}
						else
						{
							return "Invalid waveform segment type";
						}

    					// Check for any errors.
						if( errorMessage != null )
							// We have a problem, so..
							return errorMessage;  // exit with the error message.
                    }
					// End if - non zero duration

                    // Save the last entered amplitude.
                    lastAmplitude = amplitude;
                }
				//= end loop through the array of wave segments ==========
            }
			//= end loop for repetition ================================

    		return null;
		}
		// End method CreateWave -----------------


		//------ CreateZeroArray -----------------------------
		///	<summary>        
		/// Create a zero filled wave array big enough to hold the whole waveform.
		/// After the array is created, the rest of the code can treat the wave as if it was filled
		/// with true zeros.  Thus, after this method is called, we can ignore the segment data
		/// that came from zero amplitude values and is thrown away by the automatic zeroing of the wave array.
		/// 
		/// Returns null if successful or a non-empty error string and a null wave array if a problem is found.
		///</summary>
		// End method header ============================================================
        private string CreateZeroArray( out double[] wave )
        {
			//-------- error checking section ------------------

			// Set the returned waveform to null.
			wave = null;

			// Make sure the duration is within bounds.
            if( this.duration_ms <= 0 )
                return "duration_ms = " + duration_ms + " out of range";

			// Make sure the sampling frequency is valid.
            if( this.samplingFreq_Hz <= 0 )
                return "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";


            //-------- create the zero array -------
        	// Divide the samplingFreq_Hz by 1000.0 to convert it to samples/ms, and then
        	// multiply by the waveDuration_ms to get the whole number of samples in the waveform.
            uint wave_length = (uint) Math.Ceiling( this.samplingFreq_Hz / 1000.0 * this.duration_ms );

                // Check for a zero length wave array.
                if( wave_length == 0 )
                    // The wave array length is zero, so..
                    return "waveDuration_pts is zero";

			// Create a zero filled array the desired length.
			wave = new double[ wave_length ];


			// Return null indicate success.
			return null;
        }
        // End method CreateZeroArray ----------------------


        //------ InsertSegment -------
        /// <summary>        
        /// Inserts a waveform segment into a zero filled wave array.
        /// </summary>
        // End method header ============================================================
		private string InsertSegment(
                ref double[] wave, 
				WaveSegment.SegmentType segType,
				double startAmplitude,
				double endAmplitude,
                ref double segmentStart_ms,
                double segmentDuration_ms
        )
		{
			// Check for a null wave array.
			if( wave == null )
                return "wave is null";		// return an error message.

			// Check for an out of bounds segment start time.
			if( segmentStart_ms < 0 )
				return "segmentStart_ms < 0";	// return an error message.

			// Check for an out of bounds segment duration.
			if( segmentDuration_ms <= 0 )
                return "segmentDuration_ms <= 0";	// return an error message.

			// Check for a valid sampling rate.
			if( this.samplingFreq_Hz <= 0 )
                return "samplingFreq_Hz <= 0";	// return an error message.

			//----- Compute the array indexes for the start and end of the segment -------
			long waveLength = wave.Length;
			double pts_per_ms = this.samplingFreq_Hz / 1000.0;

			// Get segment start index in [0, global_wave_length - 1].
			long segStart =  (long) Math.Floor( segmentStart_ms * pts_per_ms );
			// Get segment end index in [0, global_wave_length - 1].
			long segEnd   =  (long) Math.Floor( (segmentStart_ms + segmentDuration_ms) * pts_per_ms ) - 1;

			// Prevent negative index values from occuring.
			if( segEnd < 0 ) 
				segEnd = 0;

			// Make sure the segEnd is not past the total length of the segment.
			if( segEnd > waveLength )
				return "inserted segment exceeds length of wave";
           
			//----- Compute the start time for the next segment -----------
			//
			// Get the start of the next segment.
			long nextSegStart = segEnd + 1;
			
			// Compute the time of the next segment that starts from the segment after the 
			// last filled position in the global wave array.
			double ms_per_pt = 1.0 / pts_per_ms;
			double nextSegStart_ms = nextSegStart * ms_per_pt;

			// Compute the equivalent wave array index.
			long nextSegStart_pt = (long) Math.Floor( nextSegStart_ms * pts_per_ms );

			// Make the segment start time actually begin exactly on the next physical point.
			segmentStart_ms = nextSegStart_ms;
			
			//----- Insert the segment into the zero filled wave array ------
			long ptr = segStart;  // Insert the segment by starting the the kernal's sample array idx.
			long end_ptr = segEnd;
			double amplitude = startAmplitude, end_amplitude = endAmplitude;

			int posIdx = 0;
			// Set the bounds for a ramp.  
		    
			// Compute ramp values while pointer is in bounds.
			// Leave the const segments alone, because they are start and ending at the same level.
			while((int) ptr < end_ptr)
			{
				posIdx = (int) ptr - (int) segStart;

				if (segType == WaveSegment.SegmentType.Ramp)
				{
					wave[ptr] = YValueFromSlope(posIdx, end_amplitude, amplitude, end_ptr, segStart);
				}
				else
				{
					wave[ptr] = end_amplitude;
				}
				// Increment the ptr.
				++ptr;
			}

			// Continue to paint the rest of the buffer with the segment's amplitude.
			ptr = end_ptr;
			while( (int) ptr < wave.Length)
			{
				wave[ptr] = end_amplitude;
				++ptr;
			}

			// Check for a valid wave array.
			if( wave == null )
				// The wave array is invalid, so we should never see it here.
				// This should never occur.  
				return "wave is null";

			return null;		// return success.
		}
		// End method InsertSegment -------------



		//------ YValueFromSlope ----------
		/// <summary>
		/// Compute the value for a waveform value computing x by (x - xi).  This means that
		/// the oridinate for this method is (x - xi) and not just x.  We need to compute the
		/// yValue for the start of a segment.  If we follow standard windowing arithmetic, 
		/// we get a start value of 0 for the wave array.  However, we need to shift the 
		/// ordinate so that it doesn't start from 0, which is done by x - xi.  Thus, this method
		/// computes the slope of the original line and then uses camera to compute the correct
		/// y-value for the new x value based on the start index of the linear interpolation.
		/// 
		/// (yf - yi) / ((xf - xi) - 0) = (ys - yi) / (x - xi);
		///	Solving for ys:
		///
		/// ys = yi + x * (yf - yi) / (xf - xi);
		/// 
		/// We really only need yi for this
		/// calculation since that is the value that needs to be added to the ordinate.  We don't
		/// actually compute the value of the ordinate explicitly however.  This routine assumes 
		/// that the additive difference between the two supplied ordinates already includes the
		/// difference of the values in the two ordinates. 
		/// </summary>
		// End method header ============================================================
		private double YValueFromSlope(int x, double yf, double yi, 
			                                  double xf, double xi)
		{
			double m;

			// Compute the slope making sure we don't divide by 0.
			m = (xf - xi != 0) ? (yf -yi) / (xf - xi) : 0;

			return yi + x * m;
		}
		// End method YValueFromSlope ------------


		/// <summary>
		///	Repeatedly copy the pulse of a stimulus waveform specified
		///	by the WaveParams data.
		///
		///	It only copies the first three wave segments
		/// of the params.
		///
		///	These segments should specify a biphasic
		/// Pulse/Interpulse/Pulse sequence.
		///
		///	reps specifies the total number of such
		///	sequences including the copy.
		///	A value less than 1 is ignored because
		///	it signifies no copy.
		/// </summary>
        public void AppendRepeatPulses( int reps )
		{
		    if( reps < 1 )
                reps = 0;
            else
                reps--;

			for( int idx = 0; idx < reps; idx++ )
			{
				AppendSegment( segments[ 0 ].Clone() as WaveSegment );
				AppendSegment( segments[ 1 ].Clone() as WaveSegment );
				AppendSegment( segments[ 2 ].Clone() as WaveSegment );
			}
		}
		// End method AppendRepeatPulses -------------


		/// <summary>
		/// Appends a copy of the first three segments of a bi-pulse, giving the first
		/// segment (pulse1) a new duration.
		/// This allows a decomposed pulse to be ramped up as in force (by width)
		/// at its onset.
		/// </summary>
		public void AppendLastPulse( double duration_ms )
		{
			if( duration_ms == 0 )
			{
				PDebug.Tag( "In WaveParams.AppendlastPulse: Cannot have 0 duration for last pulse interval" );
				duration_ms = 1;
			}

			WaveSegment segment = segments[ 0 ].Clone() as WaveSegment;
			segment.Duration_ms = duration_ms;
			AppendSegment( segment );

			AppendSegment( segments[ 1 ].Clone() as WaveSegment );
			AppendSegment( segments[ 2 ].Clone() as WaveSegment );
		}
		// End method AppendLastPulse ------------------

		#region Tests

		//================== begin TestFixture class ===============================
		///	<summary>        
		///	This part of the class can only be compiled as type library
		///	with the NUnit framework.   
		///	</summary>
		// End class header ============================================================
        [TestFixture]
        public class TestFixture
        {
            // Constructor test. ---------------------------------------------------
            [Test]
            public void Constructor()
            {
               int numRepetitions = 1;
               double samplingFreq_Hz = 0;

               WaveParams wp = new WaveParams( numRepetitions, samplingFreq_Hz );

                // In test code..
               Assert.AreEqual( numRepetitions, wp.numRepetitions );
               Assert.AreEqual( samplingFreq_Hz, wp.samplingFreq_Hz );
            }
            // End Constructor test ---------------


            // CopyConstructor ---------------------------------------------------
            [Test]
            public void CopyConstructor()
            {
               int numRepetitions = 5;
               double samplingFreq_Hz = 20000;
				WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;

                WaveParams wp1 = new WaveParams( numRepetitions, samplingFreq_Hz );

                WaveParams wp2 = (WaveParams) wp1.Clone();

                // In test code..
                Assert.AreEqual( wp1.numRepetitions, wp2.numRepetitions );
                Assert.AreEqual( wp1.samplingFreq_Hz, wp2.samplingFreq_Hz );
                Assert.AreEqual( wp1.NumSegments, wp2.NumSegments );
                Console.WriteLine( "wp1.NumSegments = " + wp1.NumSegments );
                Console.WriteLine( "wp2.NumSegments = " + wp2.NumSegments );

                // Segment after the check.
                wp1.AppendSegment( new WaveSegment( type, 3, 4 ) );
                wp1.AppendSegment( new WaveSegment( type, 6, 7 ) );
                wp1.AppendSegment( new WaveSegment( type, 9, 10 ) );

                // wp1 should now have different number of segments.
                Assert.AreNotEqual( wp1.NumSegments, wp2.NumSegments );
                Console.WriteLine( "wp1.NumSegments = " + wp1.NumSegments );
                Console.WriteLine( "wp2.NumSegments = " + wp2.NumSegments );

                // Now do the copy after appending the segments.
                wp2 = (WaveParams) wp1.Clone();

                // Now both objects should have the same number of segments.
                Assert.AreEqual( wp1.NumSegments, wp2.NumSegments );
                Console.WriteLine( "wp1.NumSegments = " + wp1.NumSegments );
                Console.WriteLine( "wp2.NumSegments = " + wp2.NumSegments );
            }
            // End CopyConstructor test ---------------



            // WaveformGeneration_OneBiPhasicPulseRepetition ---------
            [Test]
			public void WaveformGeneration_OneBiPhasicPulseRepetition()
			{
				// Test data.
				int numRepetitions = 1;
				double samplingFreq_Hz = 20000;
				WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;

				// Create a waveParams object.
				WaveParams wp = new WaveParams( numRepetitions, samplingFreq_Hz );

				// Create a cathodic first biphasic pulse.
				wp.AppendSegment( new WaveSegment( type, 1,   0) );
				wp.AppendSegment( new WaveSegment( type, 1, 100) );
				wp.AppendSegment( new WaveSegment( type, 1,-100) );
				wp.AppendSegment( new WaveSegment( type, 1, -50) );

				// Get the waveform.
				double[] wave;
				wp.GetContinuousWaveform( out wave );

				// Make sure the waveform length was computed properly.
				int BIPHASIC_PULSEWIDTH_PTS = (int) (wp.duration_ms * 20);  // * 1.0 Hz * 1000.0 ms/sec
				Assert.AreEqual( wave.Length, BIPHASIC_PULSEWIDTH_PTS );
	
				// Print out the waveform.
				int ptr;

				Console.WriteLine
				(
					"wave.Length = " + wave.Length + 
					"  duration_ms * 20 = " + BIPHASIC_PULSEWIDTH_PTS
				);
				
				// Test the segment pulse amplitude's.
				for( ptr = 0; ptr < wave.Length; ptr ++ )
				{
					Console.WriteLine( ptr + " : " + wave[ ptr ] );

					if( ptr < 20 )
						Assert.AreEqual( wave[ ptr ], 0 );
					else
						if( ptr < 40 )
						Assert.AreEqual( wave[ ptr ], 100 );
					else
						if( ptr < 60 )
						Assert.AreEqual( wave[ ptr ], -100 );
					else
						if( ptr < 80 )
						Assert.AreEqual( wave[ ptr ], -50 );
				}
            }
            // End WaveformGeneration_OneBiPhasicPulseRepetition ---------------



            // WaveformGeneration_TwoBiPhasicPulseRepetitions ----------------------
            [Test]
			public void WaveformGeneration_TwoBiPhasicPulseRepetitions()
			{
				// Test data.
				int numRepetitions = 2;
				double samplingFreq_Hz = 20000;
				WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;

				// Create a waveParams object.
				WaveParams wp = new WaveParams( numRepetitions, samplingFreq_Hz );

				// Create a cathodic first biphasic pulse.
				wp.AppendSegment( new WaveSegment( type, 1,   0) );
				wp.AppendSegment( new WaveSegment( type, 1, 100) );
				wp.AppendSegment( new WaveSegment( type, 1,-100) );
				wp.AppendSegment( new WaveSegment( type, 1, -50) );

				// Get the waveform.
				double[] wave;
				wp.GetContinuousWaveform( out wave );

				// Make sure the waveform length was computed properly.
				int BIPHASIC_PULSEWIDTH_PTS = (int) (wp.duration_ms * 20);  // * 1.0 Hz * 1000.0 ms/sec
				Assert.AreEqual( wave.Length, BIPHASIC_PULSEWIDTH_PTS );
	
				// Print out the waveform.
				int ptr;

				Console.WriteLine
				(
					"wave.Length = " + wave.Length + 
					"  duration_ms * 20 = " + BIPHASIC_PULSEWIDTH_PTS
				);

				// Test the segment pulse amplitude's.
				for( ptr = 0; ptr < wave.Length; ptr ++ )
				{
					Console.WriteLine( ptr + " : " + wave[ ptr ] );

					if( ptr < 20 )
						Assert.AreEqual( wave[ ptr ], 0 );
					else
						if( ptr < 40 )
						Assert.AreEqual( wave[ ptr ], 100 );
					else
						if( ptr < 60 )
						Assert.AreEqual( wave[ ptr ], -100 );
					else
						if( ptr < 80 )
						Assert.AreEqual( wave[ ptr ], -50 );
					else
						if( ptr < 100 )
						Assert.AreEqual( wave[ ptr ], 0 );
					else
						if( ptr < 120 )
						Assert.AreEqual( wave[ ptr ], 100 );
					else
						if( ptr < 140 )
						Assert.AreEqual( wave[ ptr ], -100 );
					else
						if( ptr < 160 )
						Assert.AreEqual( wave[ ptr ], -50 );
				}
            }
            // End WaveformGeneration_TwoBiPhasicPulseRepetitions ---------------------




            // WaveformGeneration_OneRampRepetition  ------------------------------
            [Test]
			public void WaveformGeneration_OneRampRepetition()
			{
				// Test data.
				int numRepetitions = 1;
				double samplingFreq_Hz = 20000;
				WaveSegment.SegmentType type = WaveSegment.SegmentType.Ramp;

				// Create a waveParams object.
				WaveParams wp = new WaveParams( numRepetitions, samplingFreq_Hz );

				// Create a cathodic first biphasic pulse.
				wp.AppendSegment( new WaveSegment( type, 1,   0) );
				wp.AppendSegment( new WaveSegment( type, 1, 100) );
				wp.AppendSegment( new WaveSegment( type, 1, -100) );
				wp.AppendSegment( new WaveSegment( type, 1, -50) );

				// Get the waveform.
				double[] wave;
				wp.GetContinuousWaveform( out wave );

				// Make sure the waveform length was computed properly.
				int BIPHASIC_PULSEWIDTH_PTS = (int) (wp.duration_ms * 20);  // * 1.0 Hz * 1000.0 ms/sec
				Assert.AreEqual( wave.Length, BIPHASIC_PULSEWIDTH_PTS );
	
				// Print out the waveform.
				int ptr;

				Console.WriteLine
				(
					"wave.Length = " + wave.Length + 
					"  duration_ms * 20 = " + BIPHASIC_PULSEWIDTH_PTS
				);

				// Test the segment pulse amplitude's.
				for( ptr = 0; ptr < wave.Length; ptr ++ )
				{
					Console.WriteLine( ptr + " : " + wave[ ptr ] );
				}
			}
			// End WaveformGeneration_OneRampRepetition  --------------------------
        }
        //================== end TestFixture class =================================


		#endregion Test

		#region member data

		//--------- members ---------------------------------------------------------------
		int	numRepetitions;			// GRVU param 0 - always positive, range 1 to infinity
		WaveSegment[] segments;	

		/// <summary>
		///	Cycles per second, measured in Hz.  Used to compute the duration_ms
		///	field.  This is a computed field.
		/// </summary>
		double samplingFreq_Hz;	// GRVU param 1 - always positive, range? 

		/// <summary>
		///	Total time of the waveform duration in milliseconds.  This is
		///	a computed field mased on the segments array and the repetition
		///	times and is read only.
		/// </summary>
		double duration_ms;		// GRVU param 2

		/// <summary>
		///	The lead in time for the waveform.  If left unspecified, its value
		/// defaults to 0.  The lead in is added before the repetition.
		/// </summary>
		double leadIn_ms;		// GRVU param 3
		#endregion member data

	}
	// End class WaveParams
}
// End namespace


#endregion
