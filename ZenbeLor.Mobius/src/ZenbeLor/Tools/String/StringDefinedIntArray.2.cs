/*
 * Converts arrays of zero-based numbers to comma-separated one-based range text and back, so
 * {0,1,2,5} becomes "1-3, 6" and reads back as the same array. ArrayToString walks the array span
 * by span through Span2String, which groups runs rising by exactly one and reports where each run
 * ended. StringToArray splits the text on commas and hands each piece to StringSpanToArray. That
 * method appends the parsed values one at a time, in the order written.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tools.String
{
    /// <summary>
    /// Converts an array of number ranges to the corresponding comma-delimited string.
    /// Example: "elements 0, 1, 2, 3, 4, 8, 9, 10, 11, 12, 20 converts to the string, "1-5, 9-13, 21".
    /// </summary>
    public abstract class StringDefinedIntArray
    {
        public static string ArrayToString(Int32[] intArray)
        {
            if (intArray == null)
            {
                return null;
            }

            System.Text.StringBuilder baStringBuilder = new System.Text.StringBuilder();

            Int32 indexStart = 0;

            // Each Span2String call sets indexEnd, and the next span starts just after it; an
            // empty array never enters the loop and gives "".
            for (Int32 indexEnd = 0; indexStart < intArray.Length; )
            {
                string span = Span2String(intArray, indexStart, out indexEnd);
                indexStart = indexEnd + 1;
                if (span != null)
                {
                    if (baStringBuilder.Length > 0)
                    {
                        baStringBuilder.Append(", ");
                    }
                    baStringBuilder.Append(span);
                }
            }

            return baStringBuilder.ToString();
        }

        /// <summary>
        /// Extends the span from indexStart while each value is exactly one more than the one
        /// before. A repeat or drop ends it, so {3,3} gives "4, 4", and {0,1,2,8} from index 0
        /// gives "1-3" with indexEnd 2.
        /// </summary>
        private static string Span2String(Int32[] intArray, Int32 indexStart, out Int32 indexEnd)
        {
            if (intArray == null)
            {
                throw PDebug.Ex("StringDefinedIntArray", "intArray is null");
            }

            if (intArray.Length == 0)
            {
                throw PDebug.Ex("StringDefinedIntArray", "intArray is empty");
            }

            if (indexStart >= intArray.Length)
            {
                throw PDebug.Ex("StringDefinedIntArray", "Invalid indexStart: " + indexStart);
            }

            Int32 const_begin = indexStart;
            Int32 end = intArray.Length - 1;

            for (Int32 i = const_begin + 1; i < intArray.Length; i++)
            {
                if( intArray[i] != intArray[i - 1] + 1)
                {
                    end = i - 1;
                    break;
                }
                else
                {
                    if( i >= (intArray.Length - 1))
                    {
                        end = intArray.Length - 1;
                        break;
                    }
                }
            }

            indexEnd = end;

            if( const_begin == end )
            {
                // Stored values are shown one higher, so a stored 8 prints as "9".
                return (intArray[const_begin] + 1).ToString();
            }
            else
            {
                return (intArray[const_begin] + 1).ToString() + "-" + (intArray[end] + 1).ToString();
            }
        }

        public static Int32[] StringToArray(string baString)
        {
            Int32[] baIntArray = null;

            // Null or empty text gives null rather than an empty array, as does text in which no
            // piece parses.
            if (string.IsNullOrEmpty(baString))
            {
                return baIntArray;
            }

            // Int32.TryParse allows leading and trailing white space, so the space after each
            // comma in "1-5, 9" is accepted.
            string[] stringSpanArray = baString.Split(new char[] { ',' });

            foreach(string spanString in stringSpanArray)
            {
                StringSpanToArray(ref baIntArray, spanString);
            }

            return baIntArray;
        }

        private static void StringSpanToArray(ref Int32[] intArray, string spanString)
        {
            if (string.IsNullOrEmpty(spanString))
            {
                return;
            }

            // A leading minus sign also splits here, so "-3" yields an empty first part that fails
            // to parse and is skipped; pieces with more than one hyphen match neither branch.
            string[] stringIntArray = spanString.Split(new char[] { '-' });

            if( stringIntArray.Length == 1)
            {
                Int32 intParseResult;
                if (Int32.TryParse(stringIntArray[0], out intParseResult))
                {
                    intParseResult = intParseResult - 1;

                    // Numbers below 1 would become negative indexes and are dropped.
                    if (intParseResult >= 0)
                    {
                        // Array.Resize creates the array when it is null, and the value then goes
                        // into the new last slot.
                        Array.Resize(ref intArray, (intArray == null ? 0 : intArray.Length) + 1);
                        intArray[intArray.Length - 1] = intParseResult;
                    }
                }
            }
            else if( stringIntArray.Length == 2)
            {
                Int32 intParseResult_from;
                Int32 intParseResult_to;

                if (Int32.TryParse(stringIntArray[0], out intParseResult_from) && Int32.TryParse(stringIntArray[1], out intParseResult_to))
                {
                    Int32 from_minus1 = intParseResult_from - 1;
                    Int32 to_minus1 = intParseResult_to - 1;

                    // A reversed range such as "5-2" adds nothing, and only the part at or above 1
                    // is kept, so "0-3" adds 0, 1 and 2; overlapping pieces add duplicates.
                    for (Int32 num = from_minus1; num <= to_minus1; num++)
                    {
                        if (num >= 0)
                        {
                            Array.Resize(ref intArray, (intArray == null ? 0 : intArray.Length) + 1);
                            intArray[intArray.Length - 1] = num;
                        }
                    }
                }
            }
        }
    }
}
