/*
 * Holds the application's fixed numbers and lookup tables, grouped into nested abstract classes so
 * they are read as Magic.Group.Name and not instantiated. The groups cover warning tones, display
 * colours and cluster letters, cluster label codes, analog and digital I/O limits, per-amplifier
 * sampling, gain and stimulation limits, and probe electrode and well geometry. No member has
 * behaviour. The probe figures and the Amadeus volts-per-microamp factor are computed from other
 * constants at compile time.
 */
namespace ZenbeLor.Mobius.Logic
{
    public abstract class Magic
    {
        /// <summary>
        /// At the 20000 Hz sampling rates below, a 500 ms block spans 10000 sample points.
        /// </summary>
        public const int DefaultBlockDuration_ms = 500;
        /// <summary>
        /// Equals short.MaxValue but is typed double, so a division by it stays in floating point;
        /// for example 16384 / MaxShort is about 0.50.
        /// </summary>
        public const double MaxShort = 0x7FFF;  // 32767
        public const int NumStimSteps = 8;

        /// <summary>
        /// A static field, not a const, because C# cannot declare a Color struct as a constant; it
        /// is built once from red 196, green 192 and blue 184.
        /// </summary>
        public static System.Drawing.Color ColorControlDarker = System.Drawing.Color.FromArgb(196, 192, 184);

        //---------------------------------------------------
        public abstract class WarningTones
        {
            /// <summary>
            /// Acquire sounds lower and longer than Record: 300 Hz for 1000 ms against 1000 Hz for
            /// 500 ms.
            /// </summary>
            public abstract class Acquire
            {
                public const int Freq_Hz = 300;
                public const int Duration_ms = 1000;
            }
            public abstract class Record
            {
                public const int Freq_Hz = 1000;
                public const int Duration_ms = 500;
            }
        }
        //---------------------------------------------------
        public abstract class Display
        {
            /// <summary>
            /// Twelve colours, so valid indexes run 0 to 11; a larger index throws
            /// IndexOutOfRangeException rather than wrapping.
            /// </summary>
            public static System.Drawing.Color[] LineColors = new System.Drawing.Color[] {
                System.Drawing.Color.Lime,
                System.Drawing.Color.Red,
                System.Drawing.Color.DodgerBlue,
                System.Drawing.Color.Gold,
                System.Drawing.Color.Magenta,
                System.Drawing.Color.Coral,
                System.Drawing.Color.Aqua,
                System.Drawing.Color.Pink,
                System.Drawing.Color.BlueViolet,
                System.Drawing.Color.Goldenrod,
                System.Drawing.Color.Firebrick,
                System.Drawing.Color.Silver };

            /// <summary>
            /// Same sequence as LineColors shifted one place: Lime is dropped and BurlyWood
            /// appended, so entry i equals LineColors[i + 1] for i from 0 to 10; both arrays hold
            /// twelve colours.
            /// </summary>
            public static System.Drawing.Color[] EPLineColors = new System.Drawing.Color[]{
                System.Drawing.Color.Red,
                System.Drawing.Color.DodgerBlue,
                System.Drawing.Color.Gold,
                System.Drawing.Color.Magenta,
                System.Drawing.Color.Coral,
                System.Drawing.Color.Aqua,
                System.Drawing.Color.Pink,
                System.Drawing.Color.BlueViolet,
                System.Drawing.Color.Goldenrod,
                System.Drawing.Color.Firebrick,
                System.Drawing.Color.Silver,
                System.Drawing.Color.BurlyWood};

            /// <summary>
            /// The 26 capitals in order, so entry i is the letter i places after 'A'; index 25 is
            /// 'Z' and index 26 throws.
            /// </summary>
            public static char[] ClusterLabels = new char[] {
                'A','B','C','D','E','F','G','H','I','J','K','L','M','N','O','P','Q','R','S','T','U','V','W','X','Y','Z'
            };
      }
        //---------------------------------------------------
        // Cluster labels below 0: -1 unclustered, -2 deleted (not drawn); -3 marks a discarded cluster.
        public abstract class Clusters
        {
            public const int Unassigned = -2;
            public const int Unclustered = -1;
            public const int Discard = -3;
        }
        //---------------------------------------------------
        public abstract class National6071e
        {
            public const int NumDIOLines     =   8;
            /// <summary>
            /// Analog output is symmetric about zero and 20 V wide.
            /// </summary>
            public const double AnalogOutputMax_V = 10.0;
            public const double AnalogOutputMin_V = -10.0;
        }
        //---------------------------------------------------
        public abstract class Med64Amp
        {
            public const double SamplingFreq_Hz = 20000;
            public const double Gain = 1000.0; 
            public const double PreAmpGain = 1000.0;
            public const int NumChannels = 64;
            public const int NumStimulators = 4;
            /// <summary>
            /// At 200 uA per volt, StimMaxAmplitude_uA of 2000 needs 2000 / 200 = 10 V, the same as
            /// National6071e.AnalogOutputMax_V.
            /// </summary>
            public const double StimGainBig_uA_per_V = 200.0;
            public const double StimMaxAmplitude_uA = 2000.0;
            public const double StimMinDuration_ms = 0.1;
            public const double StimKnobDivider = 10.0;
        }
        //---------------------------------------------------
        public abstract class AmadeusAmp
        {
            public const double SamplingFreq_Hz = 20000;
            /// <summary>
            /// Both derived timings are written as literals, not computed from SamplingFreq_Hz:
            /// 20000 / 1000 = 20 points per millisecond and 1 / 20 = 0.05 ms, so the three must be
            /// edited together.
            /// </summary>
            public const double SamplePtsPerMillisecond_pts = 20;
            public const double TimeBetweenSamplePts_ms = 0.05; // msec 
            public const double PreAmpGain = 10.0;
            public const int NumChannels = 64;
            public const int NumStimulators = 2;
            public const int Head = 0;
            public const int Loopback = 1;
            public const int Stim1Index = 0;
            public const int Stim2Index = 1;
            // Stim defines
            public const double StimMaxAmplitude_uA = 100.0;
            /// <summary>
            /// Evaluated at compile time as 4.0 / 100.0 = 0.04 V per microamp, so the full 100 uA
            /// maps to 4 V and 25 uA maps to 1 V.
            /// </summary>
            public const double VoltsPerMicroAmp = 4.0 / StimMaxAmplitude_uA;
            /// <summary>
            /// Each table has five entries, and each no-pre-amp range is ten times the pre-amp
            /// range at the same position (2.3 against 23.0), the same factor as PreAmpGain.
            /// </summary>
            public static int[] Gains = new int[] {217, 170, 100, 40, 20 }; 
            public static string[] InputRangePreAmp_mV = new string[] {"2.3", "2.9", "5.0", "12.5", "25.0" }; 
            public static string[] InputRangeNoPreAmp_mV = new string[] {"23.0", "29.0", "50.0", "125.0", "250.0"}; 
            // These are limitations based on what the FPGA stim code can do
            public const int MaxStimPatternReps = 0x7FFF;  // 32767
            public const int MaxStimPatternSegments = 64;
        }
        //---------------------------------------------------
		/// <summary> 
		/// Balboa specific settings and constants.
		/// </summary>
		public abstract class BalboaAmp
		{
			/// <summary>
			/// Every value matches AmadeusAmp except stimulation, which is capped in volts by
			/// StimMaxAmplitude_V and has no microamp conversion.
			/// </summary>
			public const double SamplingFreq_Hz = 20000;
			public const double SamplePtsPerMillisecond_pts = 20;
			public const double TimeBetweenSamplePts_ms = 0.05; // msec 
			public const double PreAmpGain = 10.0;
			public const int NumChannels = 64;
			public const int NumStimulators = 2;
			public const int Head = 0;
			public const int Loopback = 1;
			public const int Stim1Index = 0;
			public const int Stim2Index = 1;
            /// <summary>
            /// Maximum voltage to send to pre-amplifier for stimulation.
            /// </summary>
			public const double StimMaxAmplitude_V = 2.0;
			public static int[] Gains = new int[] {217, 170, 100, 40, 20 }; 
			public static string[] InputRangePreAmp_mV = new string[] {"2.3", "2.9", "5.0", "12.5", "25.0" }; 
			public static string[] InputRangeNoPreAmp_mV = new string[] {"23.0", "29.0", "50.0", "125.0", "250.0"}; 
			// These are limitations based on what the FPGA stim code can do
			public const int MaxStimPatternReps = 0x7FFF;  // 32767
			public const int MaxStimPatternSegments = 64;
		}

		//---------------------------------------------------
        public abstract class Probe {
            public const int NumRows = 8;
            public const int NumCols = 8;
            /// <summary>
            /// 8 x 8 = 64 electrodes, numbered row by row as the grid below shows, so electrode e
            /// sits at row e / 8 and column e % 8; electrode 27 is row 3, column 3.
            /// </summary>
            public const int NumElectrodes = NumRows * NumCols;
            
            public abstract class OneWell {
                public const int NumWells = 1;
                /// <summary>
                /// 64 / 1 = 64 targets in the single well.
                /// </summary>
                public const int StimTargetsPerWell = NumElectrodes/NumWells;
                public const int RowsPerWell = NumRows;
                public const int ColsPerWell = NumCols;
                /// <summary>
                /// Wells are zero-based, so well number n has enum value n - 1.
                /// </summary>
                public enum Wells {well1=0};
             }

            public abstract class FourWell {
                public const int NumWells = 4;
                /// <summary>
                /// 64 / 4 = 16 targets per well, laid out 4 by 4.
                /// </summary>
                public const int StimTargetsPerWell = NumElectrodes/NumWells;
                public const int RowsPerWell = NumRows/2; // this is also the # of cols because well are square
                public const int ColsPerWell = NumCols/2;
                public enum Wells { well1=0, well2, well3, well4};
            }
            public abstract class EightWell {
                public const int NumWells = 8;
                /// <summary>
                /// 64 / 8 = 8 targets per well, and RowsPerWell 8 / 4 = 2 times ColsPerWell 8 / 2 =
                /// 4 gives the same 8.
                /// </summary>
                public const int StimTargetsPerWell = NumElectrodes/NumWells;
                public const int RowsPerWell = NumRows/4;
                public const int ColsPerWell = NumCols/2;
                public enum Wells { well1=0, well2, well3, well4, well5, well6, well7, well8};
            }

            // Electrode numbering:
            /*
                0  1  2  3  4  5  6  7       
                8  9 10 11 12 13 14 15 
               16 17 18 19 20 21 22 23 
               24 25 26 27 28 29 30 31 
               32 33 34 35 36 37 38 39 
               40 41 42 43 44 45 46 47 
               48 49 50 51 52 53 54 55  
               56 57 58 59 60 61 62 63       
            */						
        }

        //---------------------------------------------------
        public enum AmplifierTypes {original, amadeus };
   }
}
