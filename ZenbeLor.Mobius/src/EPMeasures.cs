/*
 * Names each evoked-potential measure the program can compute and turns a measure's name, given as
 * a string, into its enum value. The enum's ordinal values serve as measure indices: NumMeasures
 * is taken from the position of None, so it counts every member declared before it. ToEPMeasure is
 * the reverse of the enum's own ToString, since each case string is exactly the member's
 * identifier, so a name written out with ToString reads back as the same member.
 */
using System.Management;
using System.Security.Cryptography;

namespace ZenbeLor.Mobius
{
    public static class EPMeasures
    {
        public enum MeasureTypes
           {
                AmplitudePeakToPeak,
		        AmplitudeMinimum,
		        AmplitudeMaximum,
		        TimeOfAmplitudeMinimum,
		        TimeOfAmplitudeMaximum,
		        TimeOfAmplitudeMaxToMax, 
                TimeOfAmplitudeMaxToMin, 
                TimeOfAmplitudeMinToMin, 
                TimeOfAmplitudeMinToMax, 
                TimeFromMinimumToHalfMinimum,
                TimeFromMaximumToHalfMaximum,
                SlopeLinearFit,
                Slope1090LinearFit,
                Slope1040LinearFit,
                AreaAbsolute,
                AreaPopSpike,
                PPRAmplitudePeakToPeak,
		        PPRAmplitudeMinimum,
		        PPRAmplitudeMaximum,
		        PPRTimeOfAmplitudeMinimum,
		        PPRTimeOfAmplitudeMaximum,
                PPRSlopeLinearFit,
                PPRSlope1090LinearFit,
                PPRSlope1040LinearFit,
                PPRAreaAbsolute,
                PPRAreaPopSpike,
                /// <summary>
                /// None has to stay the last member, because NumMeasures is read from its ordinal;
                /// a new measure goes above it, and then the count grows by one with no other
                /// change.
                /// </summary>
                None
             }
        /// <summary>
        /// With the 26 members listed above None, None has ordinal 26, so NumMeasures is 26 and the
        /// valid measure indices run from 0 to 25; inserting a member in the middle also shifts the
        /// ordinal of every member after it.
        /// </summary>
        public const int NumMeasures = (int)MeasureTypes.None;

        /// <summary>
        /// Matching is exact and case-sensitive: "amplitudeminimum" or " AmplitudeMinimum" matches
        /// no case and gives None.
        /// </summary>
        public static MeasureTypes ToEPMeasure(string type)
        {
            // Starting at None makes None the result for any string that no case matches,
            // including null, since a switch on a null string just finds no case and no exception
            // is thrown.
            MeasureTypes retval = MeasureTypes.None;
            switch (type)
            {
                case "AmplitudePeakToPeak":
                    retval = MeasureTypes.AmplitudePeakToPeak;
                    break;
                case "AmplitudeMinimum":
                    retval = MeasureTypes.AmplitudeMinimum;
                    break;
                case "AmplitudeMaximum":
                    retval = MeasureTypes.AmplitudeMaximum;
                    break;
                case "TimeOfAmplitudeMinimum":
                    retval = MeasureTypes.TimeOfAmplitudeMinimum;
                    break;
                case "TimeOfAmplitudeMaximum":
                    retval = MeasureTypes.TimeOfAmplitudeMaximum;
                    break;
                case "TimeOfAmplitudeMaxToMax":
                    retval = MeasureTypes.TimeOfAmplitudeMaxToMax;
                    break;
                case "TimeOfAmplitudeMaxToMin":
                    retval = MeasureTypes.TimeOfAmplitudeMaxToMin;
                    break;
                case "TimeOfAmplitudeMinToMin":
                    retval = MeasureTypes.TimeOfAmplitudeMinToMin;
                    break;
                case "TimeOfAmplitudeMinToMax":
                    retval = MeasureTypes.TimeOfAmplitudeMinToMax;
                    break;
                case "TimeFromMinimumToHalfMinimum":
                    retval = MeasureTypes.TimeFromMinimumToHalfMinimum;
                    break;
                case "TimeFromMaximumToHalfMaximum":
                    retval = MeasureTypes.TimeFromMaximumToHalfMaximum;
                    break;
                case "SlopeLinearFit":
                    retval = MeasureTypes.SlopeLinearFit;
                    break;
                case "Slope1090LinearFit":
                    retval = MeasureTypes.Slope1090LinearFit;
                    break;
                case "Slope1040LinearFit":
                    retval = MeasureTypes.Slope1040LinearFit;
                    break;
                case "AreaAbsolute":
                    retval = MeasureTypes.AreaAbsolute;
                    break;
                case "AreaPopSpike":
                    retval = MeasureTypes.AreaPopSpike;
                    break;
                case "PPRAmplitudePeakToPeak":
                    retval = MeasureTypes.PPRAmplitudePeakToPeak;
                    break;
                case "PPRAmplitudeMinimum":
                    retval = MeasureTypes.PPRAmplitudeMinimum;
                    break;
                case "PPRAmplitudeMaximum":
                    retval = MeasureTypes.PPRAmplitudeMaximum;
                    break;
                case "PPRTimeOfAmplitudeMinimum":
                    retval = MeasureTypes.PPRTimeOfAmplitudeMinimum;
                    break;
                case "PPRTimeOfAmplitudeMaximum":
                    retval = MeasureTypes.PPRTimeOfAmplitudeMaximum;
                    break;
                case "PPRSlopeLinearFit":
                    retval = MeasureTypes.PPRSlopeLinearFit;
                    break;
                case "PPRSlope1090LinearFit":
                    retval = MeasureTypes.PPRSlope1090LinearFit;
                    break;
                case "PPRSlope1040LinearFit":
                    retval = MeasureTypes.PPRSlope1040LinearFit;
                    break;
                case "PPRAreaAbsolute":
                    retval = MeasureTypes.PPRAreaAbsolute;
                    break;
                case "PPRAreaPopSpike":
                    retval = MeasureTypes.PPRAreaPopSpike;
                    break;
                // This case returns the same value as the default path; it only makes the round
                // trip for None explicit.
                case "None":
                    retval = MeasureTypes.None;
                    break;
            }

            // None cannot tell apart the text "None" from text that failed to parse, so a caller
            // that needs to know about bad input has to compare the string itself.
            return retval;
        }
    }
}
