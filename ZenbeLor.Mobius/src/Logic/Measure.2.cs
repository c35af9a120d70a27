/*
 * Holds the cursor settings for one measurement across several channels: three X cursors in
 * milliseconds and one Y cursor in microvolts per channel, plus a name, a measure type, a Y range
 * and a show flag. The constructor builds one cursor row per channel and seeds it from fixed
 * starting positions. The getters and setters take 1-based cursor numbers; on bad input they pass
 * a message to PDebug.Tag instead of throwing, and the getters then return NaN. Clone and the two
 * SetCursors methods copy cursor values between measures. SaveToStream writes the measure as a
 * tagged text block, with X cursor lines first and Y cursor lines after.
 */
using System;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class Measure : ICloneable
    {
        /// <summary>
        /// Both cursor kinds are seeded from this array by cursor index, so numXCursors must not
        /// exceed its length of 3. The single Y cursor gets the first entry, 20.
        /// </summary>
        readonly double[] initialCursorPositions = new double[] { 20d, 30d, 40d };
        double yMax = Double.NaN;
        double yMin = Double.NaN;

        private string name;
        private EPMeasures.MeasureTypes type;
        private bool showState;

        /// <summary>
        /// These counts have no setters. ArrangeCursorOrder reads indexes 0 to 2 directly, so it
        /// depends on there being exactly three X cursors.
        /// </summary>
        int numXCursors = 3;
        int numYCursors = 1;

        int numChannels;

        double[][] xcursor_ms;
        double[][] ycursor_uV;

        public object Clone()
        {
            // The constructor seeds default cursors, and the loops below replace them with
            // row-by-row copies. Because the copies are separate arrays, later cursor edits on the
            // clone do not reach the original.
            Measure clone = new Measure(name, type, numChannels, showState, yMax, yMin);
            clone.xcursor_ms = new double[xcursor_ms.Length][];
            for (int i = 0; i < xcursor_ms.Length; i++)
            {
                clone.xcursor_ms[i] = (double[])xcursor_ms[i].Clone();
            }
            clone.ycursor_uV = new double[ycursor_uV.Length][];
            for (int i = 0; i < ycursor_uV.Length; i++)
            {
                clone.ycursor_uV[i] = (double[])ycursor_uV[i].Clone();
            }
            return clone;
        }

        public Measure(string name, EPMeasures.MeasureTypes type, int numChannels, bool showState, double yMax, double yMin)
        {
            this.name = name;
            this.type = type;
            this.showState = showState;
            this.yMax = yMax;
            this.yMin = yMin;
            this.numChannels = numChannels;

            // The array is jagged, one row per channel. With numChannels of zero both arrays are
            // empty and every channel index is out of range.
            xcursor_ms = new double[numChannels][];

            // Fill with 3 evenly spaced cursors
            for (int i = 0; i < numChannels; i++)
            {
                xcursor_ms[i] = new double[numXCursors];

                for (int j = 0; j < numXCursors; j++)
                {
                    xcursor_ms[i][j] = initialCursorPositions[j];
                }
            }

            ycursor_uV = new double[numChannels][];

            // Fill with the initial cursor positions
            for (int i = 0; i < numChannels; i++)
            {
                ycursor_uV[i] = new double[numYCursors];

                for (int j = 0; j < numYCursors; j++)
                {
                    ycursor_uV[i][j] = initialCursorPositions[j];
                }
            }
        }

        /// <summary>
        /// Sorts one channel's X cursors in place by working on local copies and writing all three
        /// back. The channel is not range-checked here, so a bad index throws. For every type, C1
        /// and C2 are swapped when out of order. C3 is included only for the three listed types.
        /// Example with AreaPopSpike and 40, 30, 20: the first swap gives 30, 40, 20; then c3
        /// becomes 40 and c2 becomes 20; since 30 &gt; 20, the result is 20, 30, 40. For any other
        /// type the same input ends as 30, 40, 20.
        /// </summary>
        public void ArrangeCursorOrder(int channel)
        {
            // In increasing order, where the user gave us
            double c1 = xcursor_ms[channel][0];
            double c2 = xcursor_ms[channel][1];
            double c3 = xcursor_ms[channel][2];

            // Rearrange C1 and C2
            if (c1 > c2)
            {
                double temp = c2;
                c2 = c1;
                c1 = temp;
            }

            // Rearrange C2 and C3
            if ((Type == EPMeasures.MeasureTypes.AreaPopSpike) || (Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum) || (Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum))
            {
                if (c2 > c3)
                {
                    double temp = c3;
                    c3 = c2;
                    c2 = temp;
                    // Rearrange C1 and C2 again if the moved cursor is now to the left of C1
                    if (c1 > c2)
                    {
                        // At this point c2 equals temp, so these two assignments swap c1 and c2.
                        c2 = c1;
                        c1 = temp;
                    }
                }
            }

            xcursor_ms[channel][0] = c1;
            xcursor_ms[channel][1] = c2;
            xcursor_ms[channel][2] = c3;
        }

        public double YMax
        {
            get { return yMax; }
            set { yMax = value; }
        }

        public double YMin
        {
            get { return yMin; }
            set { yMin = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public EPMeasures.MeasureTypes Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool ShowState
        {
            get { return showState; }
            set { showState = value; }
        }

        public int NumXCursors
        {
            get { return numXCursors; }
        }

        public int NumYCursors
        {
            get { return numYCursors; }
        }

        public int NumChannels
        {
            get { return numChannels; }
        }

        /// <summary>
        /// Cursor numbers run from 1 to numXCursors and map to index cursor - 1, so cursor 3 reads
        /// index 2. Only the outer array is null-checked.
        /// </summary>
        public double GetXCursor(int channel, int cursor)
        {
            if (xcursor_ms == null)
            {
                PDebug.Tag(this, "Cursor array doesn't exist!");
                return double.NaN;
            }
            else if (channel < 0 || channel >= numChannels)
            {
                PDebug.Tag(this, "Channel number out of range!");
                return double.NaN;
            }
            else if (cursor <= 0 || cursor > numXCursors)
            {
                PDebug.Tag(this, "Cursor number out of range!");
                return double.NaN;
            }

            return xcursor_ms[channel][cursor - 1];
        }

        public double GetYCursor(int channel, int cursor)
        {
            if (ycursor_uV == null)
            {
                PDebug.Tag(this, "Cursor array doesn't exist!");
                return double.NaN;
            }
            else if (channel < 0 || channel >= numChannels)
            {
                PDebug.Tag(this, "Channel number out of range!");
                return double.NaN;
            }
            else if (cursor <= 0 || cursor > numYCursors)
            {
                PDebug.Tag(this, "Cursor number out of range!");
                return double.NaN;
            }

            return ycursor_uV[channel][cursor - 1];
        }

        /// <summary>
        /// The checks run in order: NaN, then channel, then cursor. A rejected call only sends a
        /// tag and leaves the stored value unchanged. Since NaN is refused here, a NaN from
        /// GetXCursor signals a rejected read.
        /// </summary>
        public void SetXCursor(int channel, int cursor, double value_ms)
        {
            if (double.IsNaN(value_ms))
            {
                PDebug.Tag(this, "Can't set cursor to NaN!");
            }
            else if (channel < 0 || channel >= numChannels)
            {
                PDebug.Tag(this, "Channel number out of range!");
            }
            else if (cursor <= 0 || cursor > numXCursors)
            {
                PDebug.Tag(this, "Cursor number out of range!");
            }
            else
            {
                xcursor_ms[channel][cursor - 1] = value_ms;
            }
        }

        public void SetYCursor(int channel, int cursor, double value_uV)
        {
            if (double.IsNaN(value_uV))
            {
                PDebug.Tag(this, "Can't set cursor to NaN!");
            }
            else if (channel < 0 || channel >= numChannels)
            {
                PDebug.Tag(this, "Channel number out of range!");
            }
            else if (cursor <= 0 || cursor > numYCursors)
            {
                PDebug.Tag(this, "Cursor number out of range!");
            }
            else
            {
                ycursor_uV[channel][cursor - 1] = value_uV;
            }
        }

        /// <summary>
        /// Each value comes through the source's getters with 1-based numbers. If the source has
        /// fewer channels, its getter returns NaN for the missing ones, and that NaN is stored
        /// without going through the setter's NaN check.
        /// </summary>
        public void SetCursorsAllChannels(Measure measureCopy)
        {
            for (int chan = 0; chan < numChannels; chan++)
            {
                for (int xcur = 0; xcur < numXCursors; xcur++)
                {
                    xcursor_ms[chan][xcur] = measureCopy.GetXCursor(chan, xcur + 1);
                }

                for (int ycur = 0; ycur < numYCursors; ycur++)
                {
                    ycursor_uV[chan][ycur] = measureCopy.GetYCursor(chan, ycur + 1);
                }
            }
        }

        /// <summary>
        /// Only channelSource goes through the source's range checks. channelDestination indexes
        /// this measure's arrays directly.
        /// </summary>
        public void SetCursorsSingleChannel(Measure measureCopy, int channelSource, int channelDestination)
        {
            for (int cursor = 0; cursor < numXCursors; cursor++)
            {
                xcursor_ms[channelDestination][cursor] = measureCopy.GetXCursor(channelSource, cursor + 1);
            }

            for (int cursor = 0; cursor < numYCursors; cursor++)
            {
                ycursor_uV[channelDestination][cursor] = measureCopy.GetYCursor(channelSource, cursor + 1);
            }
        }


        /// <summary>
        /// The type is written by its enum name, and the doubles are formatted by string.Format
        /// using the current culture, so NaN limits appear as "NaN".
        /// </summary>
        public void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("                <measure>");

            sw.WriteLine("                      <{0}>{1}</{0}>", "measure_name", Name);
            sw.WriteLine("                      <{0}>{1}</{0}>", "measure_type", Type);
            sw.WriteLine("                      <{0}>{1}</{0}>", "measure_ymax", yMax);
            sw.WriteLine("                      <{0}>{1}</{0}>", "measure_ymin", yMin);
            sw.WriteLine("                      <{0}>{1}</{0}>", "measure_num_channels", NumChannels);
            sw.WriteLine("                      <{0}>{1}</{0}>", "measure_show_state", ShowState);

            int c, ch;

            // Each cursor line holds one cursor number across all channels, separated by spaces,
            // with no trailing space. With two channels and default values the lines read "20 20",
            // "30 30" and "40 40", then the Y line "20 20". A reader must know there are three X
            // lines before the one Y line.
            for (c = 0; c < NumXCursors; c++)
            {
                sw.Write("                      <cursor>");

                for (ch = 0; ch < NumChannels - 1; ch++)
                {
                    sw.Write("{0} ", GetXCursor(ch, c + 1));
                }

                // With NumChannels of zero this asks for channel -1, so the getter returns NaN and
                // the line holds only "NaN".
                sw.Write("{0}", GetXCursor(NumChannels - 1, c + 1));

                sw.WriteLine("</cursor>");
            }

            for (c = 0; c < NumYCursors; c++)
            {
                sw.Write("                      <cursor>");

                for (ch = 0; ch < NumChannels - 1; ch++)
                {
                    sw.Write("{0} ", GetYCursor(ch, c + 1));
                }

                sw.Write("{0}", GetYCursor(NumChannels - 1, c + 1));

                sw.WriteLine("</cursor>");
            }

            sw.WriteLine("                </measure>");
        }
    }
}
