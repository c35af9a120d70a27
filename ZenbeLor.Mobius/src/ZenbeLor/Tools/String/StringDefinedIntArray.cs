/*
 * Converts between arrays of zero-based numbers and comma-separated one-based range text, so
 * {0,1,2,3,6} becomes "1-4, 7" and back again. Writing groups runs of values that each rise by
 * exactly one; reading expands each comma-separated piece and appends its values in the order
 * written.
 */
using System;
using System.Text;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tools.String
{
    public abstract class StringDefinedIntArray
    {
        /// <summary>
        /// Null gives null and an empty array gives an empty string; spans are found left to right,
        /// each starting just after the previous one ended.
        /// </summary>
        public static string ArrayToString(int[] intArray)
        {
            if (intArray == null) { return null; }
            StringBuilder sb = new StringBuilder();
            int indexStart = 0;
            // indexEnd starts at -1 so the first span begins at index 0, and the loop stops once a
            // span has reached the last element.
            for (int indexEnd = -1; indexEnd < intArray.Length - 1; indexStart = indexEnd + 1)
            {
                string span = Span2String(intArray, indexStart, out indexEnd);
                if (span != null)
                {
                    if (sb.Length > 0) { sb.Append(", "); }
                    sb.Append(span);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Extends the span from indexStart while each value equals the previous one plus one;
        /// repeats or falling values end it, so {3,3} gives "4, 4". indexEnd reports the last index
        /// taken.
        /// </summary>
        private static string Span2String(int[] intArray, int indexStart, out int indexEnd)
        {
            #region Preliminary error checks
            if (intArray == null) { throw PDebug.Ex("StringDefinedIntArray", "intArray is null"); }
            if (intArray.Length == 0) { throw PDebug.Ex("StringDefinedIntArray", "intArray is empty"); }
            if (indexStart >= intArray.Length) { throw PDebug.Ex("StringDefinedIntArray", "Invalid indexStart: " + indexStart); }
            #endregion

            int iStart = indexStart;
            int iEnd = intArray.Length - 1;
            for (int i = iStart + 1; i < intArray.Length; i++)
            {
                if (intArray[i] != intArray[i - 1] + 1)
                {
                    iEnd = i - 1;
                    break;
                }
                else
                {
                    //if we've reached the end of the array without finding a
                    //span ending index, then this must be the end of the array.
                    if (i >= intArray.Length - 1)
                    {
                        iEnd = intArray.Length - 1;
                        break;
                    }
                }
            }

            /*Format the parsed info into a string element
             * that depends on whether there is one element (case 1)
             * or more (case 2) elements in the parsed span
             */

            indexEnd = iEnd;

            //Case 1: only one element in the span, return it as a single element
            if (iStart == iEnd)
            {
                // Values are shown one higher than stored, turning zero-based indexes into
                // one-based text.
                return (intArray[iStart] + 1).ToString();
            }

            //Case 2: two or more consecutive elements in the span,
            //        returned as a hyphenated range.
            return (intArray[iStart] + 1) + "-" + (intArray[iEnd] + 1);
        }

        /// <summary>
        /// Null or empty text gives null rather than an empty array, as does text with no usable
        /// piece.
        /// </summary>
        public static int[] StringToArray(string intArrayString)
        {
            int[] intArray = null;

            if (string.IsNullOrEmpty(intArrayString)) { return intArray; }

            // Spaces after the commas are accepted because Int32.TryParse allows leading and
            // trailing white space by default.
            string[] spanStrings = intArrayString.Split(','); //spans are separated by commas
            foreach (string spanString in spanStrings)
            {
                StringSpanToArray(ref intArray, spanString);
            }

            return intArray;
        }

        private static void StringSpanToArray(ref int[] intArray, string spanString)
        {
            if (string.IsNullOrEmpty(spanString)) { return; }

            // A minus sign also splits here, so "-3" yields an empty first part that fails to
            // parse and is ignored.
            string[] e = spanString.Split('-'); //span endpoints are separated by hyphen

            if (e.Length == 1)
            {
                //Convert from human-readable (one-based)
                //to zero-based array indexing
                int elstart;
                if (Int32.TryParse(e[0], out elstart))
                {
                    int e0 = elstart - 1;
                    // Numbers below 1 are dropped rather than stored as negative indexes.
                    if (e0 >= 0)
                    {
                        Array.Resize(ref intArray, intArray == null ? 1 : intArray.Length + 1);
                        intArray[intArray.Length - 1] = e0;
                    }
                }
            }
            else
            {
                int elstart, elend;
                // Pieces with more than one hyphen or unparsable ends are skipped; a reversed
                // range such as "5-2" adds nothing, and overlapping ranges add duplicates.
                if (e.Length == 2 && Int32.TryParse(e[0], out elstart) && Int32.TryParse(e[1], out elend))
                {
                    //Convert from human-readable (one-based)
                    //to zero-based array indexing

                    int e0 = elstart - 1;
                    int e1 = elend - 1;

                    for (int i = e0; i <= e1; i++)
                    {
                        // Only the part of a range at or above 1 is kept, so "0-3" adds 0, 1 and
                        // 2.
                        if (i >= 0)
                        {
                            Array.Resize(ref intArray, intArray == null ? 1 : intArray.Length + 1);
                            intArray[intArray.Length - 1] = i;
                        }
                    }
                }
            }
        }
    }
}
