using System;
using System.Text;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tools.String
{
    /// <summary>
    /// Provides routines to convert an array of boolean values (true, false) 
    /// to and from a generic string format.  The array values should be
    /// mostly false with only a few values set to true.  True instances are
    /// easily added to the defined string.
    /// </summary>
    /// <example>
    /// Example string: 3-25,35-68,76,95-127.  For an empty string,
    /// set all array values to false.
    /// </example>
    /// <remarks>
    /// Note that this class is abstract, so only static methods are available.
    /// </remarks>
    public abstract class StringDefinedBoolArray
    {
        /// <summary>
        /// Converts a boolean array to a specific string format fro Mobius
        /// display and user modification as text.
        /// </summary>
        /// <param name="ba">The boolean array to convert.</param>
        /// <returns>The string representation.</returns>
        public static string ArrayToString(bool[] ba)
        {
            if (ba == null)
                return null;

            StringBuilder sb = new StringBuilder();

            int startIndex = 0, stopIndex = 0;
            while (startIndex < ba.Length)
            {
                string spanString = Span2String(ba, startIndex, out stopIndex);
                startIndex = stopIndex + 1;
                if (spanString != null)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");

                    sb.Append(spanString);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a string representation for the true array values found 
        /// starting at the array index of indexStart up to the first end of the span.
        /// The ending of the span is determined by the first false value encountered
        /// following the first true value from the indexStart, or if no false value
        /// is found then the end of the array is used.
        /// </summary>
        /// <param name="ba">The boolean array containing the span of values to consider.</param>
        /// <param name="indexStart">The start index for the span.</param>
        /// <param name="indexEnd">The ending index for the span.</param>
        /// <returns>
        /// The string representation for the span of the true (or mostly true) 
        /// values of the supplied array. The index values are of the form:
        /// <list type="bullet">
        /// <item>all false:  return null</item>
        /// <item>only one true value at index i: "i+1"</item>
        /// <item>2 or more true: "i+1-j"</item>
        /// </list>
        /// </returns>
        private static string Span2String(bool[] ba, int indexStart, out int indexEnd)
        {
            if (ba == null)
                throw PDebug.Ex("StringDefinedBoolArray", "ba is null");

            if (ba.Length == 0)
                throw PDebug.Ex("StringDefinedBoolArray", "ba is empty");

            if (indexStart >= ba.Length)
                throw PDebug.Ex("StringDefinedBoolArray", "Invalid indexStart: " + indexStart);

            /* Find the start of this span for true values */
            int startIndex = indexStart;
            for (int i = indexStart; i < ba.Length; i++)
            {
                if (ba[i])
                {
                    startIndex = i;
                    break;
                }
                else if (i >= ba.Length - 1) // no true in remaining values of array
                {
                    indexEnd = ba.Length - 1;
                    return null;
                }
            }

            /* Find the end of this span for the true values */
            int stopIndex = ba.Length - 1;
            for (int i = startIndex + 1; i < ba.Length; i++)
            {
                if (!ba[i])
                {
                    stopIndex = i - 1;
                    break;
                }
                else if (i >= ba.Length - 1) // return to the end of the array
                {
                    stopIndex = ba.Length - 1;
                    break;
                }
            }

            indexEnd = stopIndex;

            /* Return as single value */
            if (startIndex == stopIndex)
                return (startIndex + 1).ToString();

            /* Return a span of values */
            return (startIndex + 1) + "-" + (stopIndex + 1);
        }

        /// <summary>
        /// This static function converts the supplied string representation of
        /// an array of booleans to an actual boolean array.
        /// </summary>
        /// <param name="baString">The string to convert, as described in the class summary.</param>
        /// <param name="arrayLength">The number of values in the resulting boolean array.</param>
        /// <returns>The resulting boolean array, or null if the input string was null.</returns>
        public static bool[] StringToArray(string baString, int arrayLength)
        {
            if (arrayLength < 0)
                throw PDebug.Ex("StringDefinedBoolArray", "Array length is invalid");

            /* Create the array with all false values */
            bool[] ba = new bool[arrayLength];
            for (int i = 0; i < ba.Length; i++)
                ba[i] = false;

            /* If a null or empty string was supplied, return the array */
            if (string.IsNullOrEmpty(baString))
                return ba;

            foreach (string spanString in baString.Split(','))
            {
                String2Array(ref ba, spanString);
            }

            return ba;
        }

        /// <summary>
        /// This private function extracts the array index (one's based) for 
        /// each index span found by splitting the supplied string, by the comma
        /// separations, then these span strings are examined for each single 
        /// value, before being handed here.  If a single value is supplied in a span 
        /// string, then that value of the boolean array is set to true.  If a
        /// string is supplied that has a beginning and ending, separated by a 
        /// hyphen, then all of the values between the indexes within the span are 
        /// also set to true.  If an error is generated, no action is taken.
        /// </summary>
        /// <param name="ba">The boolean array to update.</param>
        /// <param name="spanString">The span string, as described in the class summary.</param>
        private static void String2Array(ref bool[] ba, string spanString)
        {
            if (string.IsNullOrEmpty(spanString))
                return;

            string[] rangeString = spanString.Split('-');
            if (rangeString.Length == 1)
            {
                int index; 
                if (int.TryParse(rangeString[0], out index))
                {
                    int i = index - 1;
                    if (i >= 0 && i < ba.Length)
                    {
                        ba[i] = true;
                    }
                }
                return;
            }

            /* Otherwise, there are two values to parse */
            int rangeFrom;
            int rangeTo;

            if (rangeString.Length == 2 &&
                int.TryParse(rangeString[0], out rangeFrom) &&
                int.TryParse(rangeString[1], out rangeTo))
            {
                int startIndex = rangeFrom - 1;
                int stopIndex = rangeTo - 1;
                for (int i = startIndex; i <= stopIndex; i++)
                {
                    if (i >= 0 && i < ba.Length)
                        ba[i] = true;
                }
            }
        }
    } // end class StringDefinedBoolArray
} // end namespace ZenbeLor.Tools.String
