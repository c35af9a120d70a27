/*
 * Converts channel selection masks to compact text lists of 1-based numbers and ranges, and back
 * again. ArrayToString walks the mask with Span2String, which returns one run of consecutive true
 * entries at a time, and joins the runs with ", ". StringToArray splits such text on commas and
 * hands each piece to String2Array, which sets the matching entries. Text produced by
 * ArrayToString parses back to the same mask when StringToArray gets the original length.
 */
using System;
using System.Text;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tools.String
{
	/// <summary>
	/// Summary description for StringDefinedBoolArray.
	/// </summary>
	public abstract class StringDefinedBoolArray
	{
        /// <summary>
        /// Given a bool[], convert it to a concise string representation
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        // example:  if ba is 9, then that maps to the string "9"
        // if ba is 3..5, that maps to the string "3-5"
        // if ba is 2..4 and 8..21, that maps to the string "2-4, 8-21"
        // currently ignores trailing falses for results ending in "false", because the array length is predicateable
        public static string ArrayToString(bool[] ba)
        {
			// A null mask gives null. An empty mask gives an empty string, because the loop below
			// never runs.
			if ( ba==null )
				return null;

            StringBuilder sb = new StringBuilder();
            int indexBegin = 0;
            int indexEnd = 0;

            while( indexBegin < ba.Length )
            {
                // Each call returns the next run starting at or after indexBegin and reports its
                // last index, so the next search starts just past it. For [F,T,T,T,F,T] the runs
                // are indexes 1-3 and 5, giving "2-4, 6".
                string baString = Span2String(ba, indexBegin, out indexEnd);
                indexBegin = indexEnd+1;
                
                // Null means no true entry remains; indexEnd is then the last index, which ends
                // the loop.
                if ( baString!=null )
                {
					if ( sb.Length > 0 )
						sb.Append( ", " );
					sb.Append( baString );
               }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the run as 1-based text, a single number for a one-entry run, and sets indexEnd
        /// to the run's last 0-based index.
        /// </summary>
        private static string Span2String(bool[] ba, int indexStart, out int indexEnd)
        {
            if (ba == null)
                throw PDebug.Ex("StringDefinedBoolArray", "ba is null");
            
            // These checks cannot fail when called from ArrayToString, which passes only non-empty
            // arrays and start indexes below the length.
            if (ba.Length == 0)
                throw PDebug.Ex("StringDefinedBoolArray", "ba is empty");

            if (indexStart >= ba.Length)
                throw PDebug.Ex("StringDefinedBoolArray", "Invalid indexStart: " + indexStart); 

            // find the beginning of the span...

            int beginSpanIndex = indexStart;

            // The last iteration always either breaks or returns, so after the loop beginSpanIndex
            // is a true entry.
            for (int i = indexStart; i < ba.Length; i++)
            {
                if (ba[i])
                {
                    beginSpanIndex = i;
                    break;
                }
                else if (i >= ba.Length-1)
                {
                    indexEnd = ba.Length-1;
                    return null;
                }
            }

            // find the end of the span...

            int endSpanIndex = ba.Length - 1;

            // When the run reaches the end of the array, endSpanIndex keeps the last index set
            // above; this also covers a run that starts on the last entry, where the loop body
            // never runs.
            for (int i = beginSpanIndex+1; i < ba.Length; i++)
            {
                if (!ba[i])
                {
                    endSpanIndex = i - 1;
                    break;
                }
                else if (i >= ba.Length - 1)
                {
                    endSpanIndex = ba.Length - 1;
                    break;
                }
            }

            indexEnd = endSpanIndex;

            // create the output string

            if ( beginSpanIndex == endSpanIndex )
                return (beginSpanIndex+1).ToString();
            else
                return (beginSpanIndex + 1).ToString() + "-" + (endSpanIndex + 1).ToString();
        }

        /// <summary>
        /// Convert a concise string representation to a bool[] array
        /// </summary>
        /// <param name="baString"></param>
        /// <param name="arrayLength"></param>
        /// <returns></returns>
        // currently ignores trailing falses for results ending in "false", because the array length is predicateable
        public static bool [] StringToArray(string baString, int arrayLength)
        {
            // A negative length throws; a length of 0 gives an empty array and ignores the text.
            if (arrayLength < 0)
                throw PDebug.Ex("StringDefinedBoolArray", "Array length is invalid");
        
            bool[] ba = new bool[arrayLength];
            for (int i = 0; i < ba.Length; i++)
                ba[i] = false;

			// Null or empty text means no entry is selected.
			if ( string.IsNullOrEmpty( baString ) )
				return ba;

            // Pieces may keep the space from the ", " separator; int.TryParse with its default
            // styles accepts leading and trailing white space, so " 8-21" still parses.
            string[] segments = baString.Split(',');
            foreach (string span in segments)
                String2Array(ref ba, span);
            return ba;
        }

        /// <summary>
        /// Pieces that are not one number, or two numbers joined by a single dash, set nothing:
        /// unparsable text, "-3" (whose first part is empty) and "1-2-3" are all ignored. Numbers
        /// outside 1..length are skipped one at a time, so "60-70" on a 64-entry array sets entries
        /// 59 to 63.
        /// </summary>
        private static void String2Array(ref bool [] ba, string spanString) 
        {
			if ( string.IsNullOrEmpty( spanString ) )
				return;

            string[] limits = spanString.Split('-');

            if (limits.Length == 1)
            {
                int singleValue;
                if (int.TryParse(limits[0], out singleValue))
                {
                    int spanIndex = singleValue - 1;
                    if ((spanIndex >= 0) && (spanIndex < ba.Length))
                        ba[spanIndex] = true;
                }
                return;
            }
            
            if (limits.Length == 2)
            {
                int limit1;
                int limit2;
                if (int.TryParse(limits[0], out limit1) && int.TryParse(limits[1], out limit2))
                {
                    int limitMin = limit1 - 1;
                    int limitMax = limit2 - 1;
                    // A reversed range such as "5-3" makes limitMin larger than limitMax, so no
                    // entry is set.
                    for (int spanIndex = limitMin; spanIndex <= limitMax; spanIndex++)
					{
                        if ((spanIndex >= 0) && (spanIndex < ba.Length))
							ba[spanIndex]=true;
					}
                }
            }
        }
	}
}
