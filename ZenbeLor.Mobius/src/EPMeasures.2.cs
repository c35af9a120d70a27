/*
 * Names every electrophysiology measure the processing pipeline can compute, and turns a measure's
 * text name back into its MeasureTypes value. ToEPMeasure is the only conversion and reads no
 * shared state, so callers need no set order.
 */
namespace ZenbeLor.Mobius {
   /// <summary>
   /// this is a unified measurement list that will be used by the physiol processing pipeline
   /// source define all the possible epMeasures that can be computed via 
   /// 1. physiol processing pipeline node
   /// 2. (possibly) realtime processing pipeline
   /// 3. direct pipeline for local measurements when the data is acquired (triggered)
   /// </summary>
   public static class EPMeasures {
      /// <summary>
      /// NumMeasures is a plain literal. Nothing here derives it from MeasureTypes, so adding or
      /// removing a measure leaves it unchanged until it is edited by hand along with the enum.
      /// </summary>
      public const int NumMeasures = 26; // Maintain this manually, don't get clever here, k? 

      /// <summary>
      /// Only the first member and None carry explicit numbers. Every other member takes the
      /// previous value plus one, so the list order fixes each value and inserting a member
      /// renumbers everything after it.
      /// </summary>
      public enum MeasureTypes {
         AmplitudePeakToPeak = 0,
         AmplitudeMinimum,
         AmplitudeMaximum,
         TimeOfAmplitudeMinimum,
         TimeOfAmplitudeMaximum,
         TimeOfAmplitudeMaxToMax,
         TimeOfAmplitudeMaxToMin,
         TimeOfAmplitudeMinToMin,
         TimeOfAmplitudeMinToMax,
         TimeFromMinimumToHalfMinimum, // Strength-Duration
         TimeFromMaximumToHalfMaximum, // Strength-Duration
         TimeOfCrossingHorizCursor, // Refractory Period
         TimeOfSlopeCrossingHorizCursor, // Refractory Period
         SlopeLinearFit,
         Slope1090LinearFit,
         Slope1040LinearFit,
         AreaAbsolute,
         AreaPopSpike,
         // PPR measures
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
         /// None is pinned at 28, one past PPRAreaPopSpike at 27. Adding a member anywhere before
         /// None pushes the last implicit value to 28, so two names would share that number.
         /// </summary>
         None = 28,
      }

      /// <summary>
      /// Maps a name to its member by exact, case-sensitive match of the member's spelling, e.g.
      /// "Slope1090LinearFit" gives 14. Any other text, including null, an empty string or
      /// "slope1090linearfit", falls to default and returns None.
      /// </summary>
      public static MeasureTypes ToEPMeasure(string type) {
         MeasureTypes ret = MeasureTypes.None;
         switch (type) {
            case "AmplitudePeakToPeak": ret = MeasureTypes.AmplitudePeakToPeak; break;
            case "AmplitudeMinimum": ret = MeasureTypes.AmplitudeMinimum; break;
            case "AmplitudeMaximum": ret = MeasureTypes.AmplitudeMaximum; break;
            case "TimeOfAmplitudeMinimum": ret = MeasureTypes.TimeOfAmplitudeMinimum; break;
            case "TimeOfAmplitudeMaximum": ret = MeasureTypes.TimeOfAmplitudeMaximum; break;
            case "TimeOfAmplitudeMaxToMax": ret = MeasureTypes.TimeOfAmplitudeMaxToMax; break;
            case "TimeOfAmplitudeMaxToMin": ret = MeasureTypes.TimeOfAmplitudeMaxToMin; break;
            case "TimeOfAmplitudeMinToMin": ret = MeasureTypes.TimeOfAmplitudeMinToMin; break;
            case "TimeOfAmplitudeMinToMax": ret = MeasureTypes.TimeOfAmplitudeMinToMax; break;
            case "TimeFromMinimumToHalfMinimum": ret = MeasureTypes.TimeFromMinimumToHalfMinimum; break;
            case "TimeFromMaximumToHalfMaximum": ret = MeasureTypes.TimeFromMaximumToHalfMaximum; break;
            case "TimeOfCrossingHorizCursor": ret = MeasureTypes.TimeOfCrossingHorizCursor; break;
            case "TimeOfSlopeCrossingHorizCursor": ret = MeasureTypes.TimeOfSlopeCrossingHorizCursor; break;
            case "SlopeLinearFit": ret = MeasureTypes.SlopeLinearFit; break;
            case "Slope1090LinearFit": ret = MeasureTypes.Slope1090LinearFit; break;
            case "Slope1040LinearFit": ret = MeasureTypes.Slope1040LinearFit; break;
            case "AreaAbsolute": ret = MeasureTypes.AreaAbsolute; break;
            case "AreaPopSpike": ret = MeasureTypes.AreaPopSpike; break;
            // PPR measures
            case "PPRAmplitudePeakToPeak": ret = MeasureTypes.PPRAmplitudePeakToPeak; break;
            case "PPRAmplitudeMinimum": ret = MeasureTypes.PPRAmplitudeMinimum; break;
            case "PPRAmplitudeMaximum": ret = MeasureTypes.PPRAmplitudeMaximum; break;
            case "PPRTimeOfAmplitudeMinimum": ret = MeasureTypes.PPRTimeOfAmplitudeMinimum; break;
            case "PPRTimeOfAmplitudeMaximum": ret = MeasureTypes.PPRTimeOfAmplitudeMaximum; break;
            case "PPRSlopeLinearFit": ret = MeasureTypes.PPRSlopeLinearFit; break;
            case "PPRSlope1090LinearFit": ret = MeasureTypes.PPRSlope1090LinearFit; break;
            case "PPRSlope1040LinearFit": ret = MeasureTypes.PPRSlope1040LinearFit; break;
            case "PPRAreaAbsolute": ret = MeasureTypes.PPRAreaAbsolute; break;
            case "PPRAreaPopSpike": ret = MeasureTypes.PPRAreaPopSpike; break;
            // Matching "None" gives the same result as the default branch, so a caller cannot tell
            // an unknown name from an explicit None.
            case "None": ret = MeasureTypes.None; break;
            default: break;
         }
         return ret;
      }
   } // end of class

} // end of namespace
