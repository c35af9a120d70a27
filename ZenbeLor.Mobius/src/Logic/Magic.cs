/*
 * Gathers fixed values shared across the program: a UI color, the default block length for signal
 * sources, display palettes and labels, and per-device constants for two amplifiers and a DAQ
 * board. The classes are abstract and hold only static or constant members, so they serve as
 * namespaces and are never instantiated. Values noted as set in the GUI are not read back by
 * anything here and must be kept equal to it by hand.
 */
using System.Drawing;

namespace ZenbeLor.Mobius.Logic
{
    public abstract class Magic
    {
        public static Color ColorControlDarker = Color.FromArgb(0xC4, 0xC0, 0xB8);

        /// <summary>
        /// At 20000 Hz, a 500 ms block holds 10000 samples per channel.
        /// </summary>
        public const int DefaultBlockDuration_ms = 500;                 // used by the Command Generator, DAQ 6071e, Replay node, ultimately any source of signal.
        public const double MaxShort = 32767;
        public const int NumStimSteps = 8;

        /// <summary>
        /// These colors are used in the trace graph and must all be different.
        /// </summary>
        public abstract class Display
        {
            /// <summary>
            /// There are twelve entries, so at most twelve traces get distinct colors from this
            /// array.
            /// </summary>
            public static Color[] LineColors =
            {
                Color.Lime,Color.Red,Color.DodgerBlue,Color.Gold,Color.Magenta,Color.Coral,Color.Aqua,Color.Pink,Color.BlueViolet,
                Color.Goldenrod,Color.Firebrick,Color.Silver
            };
            /// <summary>
            /// Also twelve entries; it leaves out Lime, which leads LineColors, and ends with
            /// BurlyWood instead.
            /// </summary>
            public static Color[] EPLineColors = // modified for EPCalculationTableNode to include Color.Lime
            {
                Color.Red,Color.DodgerBlue,Color.Gold,Color.Magenta,Color.Coral,Color.Aqua,Color.Pink,Color.BlueViolet,
                Color.Goldenrod,Color.Firebrick,Color.Silver,Color.BurlyWood
            };

            /// <summary>
            /// Holds the 26 letters A to Z in order, one for each index from 0 to 25.
            /// </summary>
            public static char[] ClusterLabels =
            {
                'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M',
                'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
            };

        }

        public abstract class Med64Amp
        {
            public const double SamplingFreq_Hz = 20000.0;
            public const double SamplePtsPerMillisecond_pts = 20.0;		// 1000 milliseconds per second
            /// <summary>
            /// 0.05 ms is 1000 ms divided by 20000 Hz, the inverse of SamplePtsPerMillisecond_pts.
            /// </summary>
            public const double TimeBetweenSamplePts_ms = 0.05;			// 1 millisec/samplingFreq_Hz

            // Gains
            public const double Gain = 1000.0f;						// prepacking V/V		Gx
            public const double PreAmpGain = 1000.0f;					// postpacking V/V		Gd


            // Channels
            public const int NumChannels = 64; 						// SAS depends on 64 only

            // Stim
            public const int NumStimulators = 4;
            /// <summary>
            /// With this gain, the StimMaxAmplitude_uA of 2000 uA corresponds to 10 V.
            /// </summary>
            public const double StimGainBig_uA_per_V = 200;				// keep this for baseline matching (not StimGainMedium_uA_per_V = 20)
            public const double StimMaxAmplitude_uA = 2000.0f;
            public const double StimMinDuration_ms = 0.1;
            public const double StimKnobDivider = 10.0f;  				// knob is voltage that's multiplied by StimGainBig_uA_per_V


        }

        public abstract class AmadeusAmp
        {
            public const double SamplingFreq_Hz = 20000.0;
            public const double SamplePtsPerMillisecond_pts = 20.0;		// 1000 milliseconds per second
            public const double TimeBetweenSamplePts_ms = 0.05;			// 1 millisec/samplingFreq_Hz

            // Gains
            public const double PreAmpGain = 10.0f;						// postpacking V/V		Gd
            // All Gains must be set in LabVIEW GUI

            public static int[] Gains = { 217, 170, 100, 40, 20, 10, 1 };

            // All Input Ranges must be set in LabVIEW GUI

            public static string[] InputRangePreAmp_mV = { "2.3", "2.9", "5.0", "12.5", "25.0" };		// prepacking V (after pre-amp, before amp)
            /// <summary>
            /// Each entry is ten times the matching InputRangePreAmp_mV entry, in line with a
            /// PreAmpGain of 10.
            /// </summary>
            public static string[] InputRangeNoPreAmp_mV = { "23.0", "29.0", "50.0", "125.0", "250.0" };

            // Channels
            public const int NumChannels = 64; // used by opStatus

            // Stim
            public const int NumStimulators = 2;
            public const int Head = 0;						// no MCS header
            public const int Loopback = 1;					// feed output directly back to AI so output can be recorded	
            public const int Stim1Index = 0;
            public const int Stim2Index = 1;
            public const double StimMaxAmplitude_uA = 100.0f;	// LabVIEW GUI scales volts by 100 uA/V
            /// <summary>
            /// At 0.04 V per uA, the 100 uA maximum corresponds to 4 V.
            /// </summary>
            public const double VoltsPerMicroAmp = 0.04;				// 40 mV/1 uA
            public const int MaxStimPatternReps = 256;			// must agree with LV GUI
            public const int MaxStimPatternSegments = 64;		// not enforced
        }


        public abstract class National6071e
        {
            public const int NumDIOLines = 8;
            /// <summary>
            /// Analog output voltages must stay within -10 V to +10 V.
            /// </summary>
            public const double AnalogOutputMax_V = 10.0;
            public const double AnalogOutputMin_V = -10.0;
        }
    }
}
