/*
 * Keeps the settings of one measurement (name, type, display flag, Y limits) plus three cursor
 * positions per channel, held in milliseconds. The constructor fills every channel with the same
 * starting cursors. GetCursor and SetCursor address cursors 1-based, and on a bad channel, cursor
 * or NaN value they tag a debug message instead of throwing. ArrangeCursorOrder reorders one
 * channel's cursors, the SetCursors methods copy positions from another measure, SaveToStream
 * writes a measure element, and Clone returns a copy that shares no arrays with the original.
 */
using System;
using System.IO;

using NationalInstruments.Analysis.Math;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// The class that stores and manipulates settings for an individual measurement.
    /// </summary>
    public class Measure : System.ICloneable
    {
		#region Non-public attributes: Settings

		/// <summary>
		/// The measure's user assigned name.
		/// </summary>
		private string name;

        /// <summary>
        /// The measure's type.
        /// </summary>
        private EPMeasures.MeasureTypes type;

        /// <summary>
        /// Tells whether to include this measure in the graph display.
        /// </summary>
        private bool showState;

        /// <summary>
        /// An array of 3-cursor arrays -- one for each channel.
        /// </summary>
        private double[][] cursor_ms;

        /// <summary>
        /// A copy of the initial starting positions of the cursors.
        /// </summary>
        private readonly double[] initialCursorPositions = {20.0, 30.0, 40.0};

        /// <summary>
        /// Number of cursors.
        /// </summary>
        private int numCursors = 3;

        /// <summary>
        /// Number of channels.
        /// </summary>
        private int numChannels;

		/// <summary>
		/// The maximum possible Y value for all measurement tasks.  Used to determine the appropriate
		/// constraints to put on the position of the cursor.
		/// </summary>
		private double yMax = double.NaN;

		/// <summary>
		/// The minimum possible Y value for all measurement tasks.  Used to determine the appropriate
		/// constraints to put on the position of the cursor.
		/// </summary>
		private double yMin = double.NaN;

        #endregion

        #region Object lifetime

        /// <summary>
        /// Constructs a measurement object.
        /// </summary>
        /// <param name="name">The user assigned name for this measure.</param>
        /// <param name="type">The type of measurement.</param>
        /// <param name="numChannels">The number of channels.</param>
        /// <param name="showState">Whether or not to show this measure on the graph.</param>
        /// <param name="yMax">The yMax value of the graph.</param>
        /// <param name="yMin">The yMin value of the graph.</param>
        public Measure(string name, EPMeasures.MeasureTypes type, int numChannels,
                             bool showState, double yMax, double yMin)
        {
        	// Set the settings
        	this.name = name;
        	this.type = type;
        	this.showState = showState;
        	this.yMax = yMax;
        	this.yMin = yMin;
            this.numChannels = numChannels;

            // Construct the cursors . . .
            cursor_ms = new double[numChannels][];
            // Each channel gets its own inner array, so moving one channel's cursor never moves
            // another's; two channels start as [20, 30, 40] each, and a negative numChannels
            // throws when the outer array is allocated.
            for (int j = 0; j < numChannels; j++)
            {
                cursor_ms[j] = new double[numCursors];

                for (int i = 0; i < numCursors; i++)
                {
                    cursor_ms[j][i] = initialCursorPositions[i];
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Arrange cursor order on the graph.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void ArrangeCursorOrder(int channel)
        {
            // Works on local copies of the three cursors and writes them all back at the end; the
            // channel index is used directly, so a value outside 0 to NumChannels - 1 throws
            // IndexOutOfRangeException.
            double t_ms, s_ms0, s_ms1;
            t_ms = this.cursor_ms[channel][0];
            s_ms0 = this.cursor_ms[channel][1];
            s_ms1 = this.cursor_ms[channel][2];
            // exchange t and s if t is to the right of s.
            if (t_ms > s_ms0)
            {
                // Swap so cursor 1 is never to the right of cursor 2: t = 35, s0 = 30 becomes t =
                // 30, s0 = 35.
                double s_ms0_ = s_ms0;
                s_ms0 = t_ms;
                t_ms = s_ms0_;
            }

            // Only these three types also order the third cursor, for example s0 = 35, s1 = 32
            // becomes s0 = 32, s1 = 35; for every other type cursor 3 stays where it is.
            if (
                this.Type == EPMeasures.MeasureTypes.AreaPopSpike ||
                this.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum ||
                this.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum)
            {
                // exchange s1 and s0 if s1 is to the left of s0 
                if (s_ms0 > s_ms1)
                {
                    double s_ms1_ = s_ms1;
                    s_ms1 = s_ms0;
                    s_ms0 = s_ms1_;
                    // exchange t and s0 again if the moved cursor is now to the left of t.
                    if (t_ms > s_ms0)
                    {
                        s_ms0 = t_ms;
                        t_ms = s_ms1_;
                    }
                }
            }

            // The cursors are written back in slot order, so slot 0 always holds the value that
            // ended up in t_ms.
            this.cursor_ms[channel][0] = t_ms;
            this.cursor_ms[channel][1] = s_ms0;
            this.cursor_ms[channel][2] = s_ms1;
        }

		#endregion

		#region Public properties

		/// <summary>
		/// Gets and sets the maximum Y value for this measure.
		/// </summary>
		public double YMax
		{
			get { return this.yMax; }
			set { this.yMax = value; }
		}

		/// <summary>
		/// Gets and sets the minimum Y value for this measure.
		/// </summary>
		public double YMin
		{
			get { return this.yMin; }
			set { this.yMin = value; }
		}

		/// <summary>
		/// Gets and sets the user assigned name for this measure.
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Gets and sets the measurement type.
		/// </summary>
        public EPMeasures.MeasureTypes Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// Gets and sets the measurement state.
		/// </summary>
		public bool ShowState
		{
			get { return this.showState; }
			set { this.showState = value; }
		}

        /// <summary>
        /// Gets the number of cursors.
        /// </summary>
        public int NumCursors { get { return this.numCursors; } }

        /// <summary>
        /// Gets the number of channels.
        /// </summary>
        public int NumChannels { get { return this.numChannels; } }

        #endregion Public accessor/mutators

        #region Public methods

        /// <summary>
        /// Get the cursor values for a given channel and cursor.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="cursor">The cursor.</param>
        /// <returns>The cursor value.</returns>
        public double GetCursor(int channel, int cursor)
        {

            // Every failure returns NaN instead of throwing, so callers must test the result with
            // double.IsNaN.
            if (this.cursor_ms == null)
            {
                PDebug.Tag(this, "Cursor array doesn't exist!");
                return double.NaN;
            }
            if (channel < 0 || channel >= numChannels)
            {
                PDebug.Tag(this, "Channel number out of range!");
                return double.NaN;
            }
            // Cursors are numbered 1 to NumCursors (1 to 3) and map to array index cursor - 1;
            // cursor 0 is out of range.
            if (cursor <= 0 || cursor > numCursors)
            {
                PDebug.Tag(this, "Cursor number out of range!");
                return double.NaN;
            }

            return this.cursor_ms[channel][cursor - 1];
        }

        /// <summary>
        /// Set the cursor values for a given channel and cursor.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="cursor">The cursor.</param>
        /// <param name="value_ms">The value to set.</param>
        public void SetCursor(int channel, int cursor, double value_ms)
        {
            // NaN is the value GetCursor returns on failure, so refusing it here keeps a failed
            // read from being stored through this method.
            if (double.IsNaN(value_ms))
            {
                PDebug.Tag(this, "Can't set cursor to NaN!");
                return;
            }
            if (channel < 0 || channel >= numChannels)
            {
                PDebug.Tag(this, "Channel number out of range!");
                return;
            }
            if (cursor <= 0 || cursor > numCursors)
            {
                PDebug.Tag(this, "Cursor number out of range!");
                return;
            }

            // Same 1-based mapping as GetCursor: cursor 2 is stored in array slot 1.
            this.cursor_ms[channel][cursor - 1] = value_ms;
        }

        /// <summary>
        /// Set the positions of the cursors for all channels.
        /// </summary>
        /// <param name="measureCopy">A copy of another measure to get the cursor positions from.</param>
        public void SetCursorsAllChannels(Measure measureCopy)
        {
            // Reads through GetCursor with 1-based numbers (j + 1) but writes the array with
            // 0-based j; if the source has fewer channels, GetCursor returns NaN and that NaN is
            // stored, because this writes the array directly instead of calling SetCursor.
            for (int i = 0; i < this.numChannels; i++)
            {
                for (int j = 0; j < this.numCursors; j++)
                {
                    this.cursor_ms[i][j] = measureCopy.GetCursor(i, j + 1);
                }
            }
        }

        /// <summary>
        /// Set the positions of the cursors for a single channel.
        /// </summary>
        /// <param name="measureCopy">A copy of another measure to get the cursor positions from.</param>
        /// <param name ="channelSource">The channel of the measure copy to get the cursor positions for.</param>
        /// <param name ="channelDestination">The channel of this instance of the measure to set the cursor positions for.</param>
        public void SetCursorsSingleChannel(Measure measureCopy, int channelSource, int channelDestination)
        {
            // channelDestination is used as a raw array index and throws if out of range, while a
            // bad channelSource only makes GetCursor return NaN, which is stored.
            for (int i = 0; i < this.numCursors; i++)
            {
                this.cursor_ms[channelDestination][i] = measureCopy.GetCursor(channelSource, i + 1);
            }
        }

        /// <summary>
        /// Save settings to a stream.  This method plus the method ReadFromXml() is used to
        /// create and read spike detection presets.
        /// P1.12.0
        /// </summary>
        /// <param name="sw">The destination stream.</param>
        public void SaveToStream(System.IO.StreamWriter sw)
        {
            // Written lines are indented to sit inside the caller's enclosing element.
            sw.WriteLine("                <measure>");

            sw.WriteLine("                      <"+"measure_name"+">" + this.Name + "</"+"measure_name"+">");
            // The type is written by name through ToString, not as an integer, so renaming a
            // MeasureTypes member changes saved output.
            sw.WriteLine("                      <"+"measure_type"+">" + this.Type.ToString() + "</"+"measure_type"+">");
            sw.WriteLine("                      <"+"measure_ymax"+">" + this.yMax.ToString() + "</"+"measure_ymax"+">");
            sw.WriteLine("                      <"+"measure_ymin"+">" + this.yMin.ToString() + "</"+"measure_ymin"+">");
            sw.WriteLine("                      <" + "measure_num_channels" + ">" + this.NumChannels.ToString() + "</" + "measure_num_channels" + ">");
            sw.WriteLine("                      <"+"measure_show_state"+">" + this.ShowState.ToString() + "</"+"measure_show_state"+">");
            // P1.29.1 changed for alternate num channels
            int i, j;
            // One cursor element per cursor index, each holding that cursor's position for every
            // channel, separated by spaces; two channels at the defaults give 20 20, 30 30 and 40
            // 40, and the last channel is written after the loop so no trailing space appears.
            for (i = 0; i < this.NumCursors; i++)
            {
                sw.Write("                      <"+"cursor"+">");
                for (j = 0; j < this.NumChannels - 1; j++)
                {
                    sw.Write("{0} ", this.GetCursor(j, i + 1));
                }
                sw.Write("{0}", this.GetCursor(this.NumChannels - 1, i + 1));
                sw.WriteLine("</"+"cursor"+">");
            }

            sw.WriteLine("                </measure>");
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Performs a deep copy.
        /// </summary>
        /// <returns>The copy.</returns>
        public object Clone()
        {
            // The constructor already builds fresh cursor arrays at the starting positions; they
            // are replaced below by copies of this instance's arrays.
            Measure measure = new Measure(this.name, this.type, this.numChannels, this.showState, this.yMax, this.yMin);
            // Cloning the outer array alone would still share the per-channel arrays, so each one
            // is cloned in the loop to make the copy independent.
            measure.cursor_ms = (double[][])this.cursor_ms.Clone();
            for (int i = 0; i < measure.cursor_ms.Length; i++)
            {
                measure.cursor_ms[i] = (double[])this.cursor_ms[i].Clone();
            }
            return measure;
        }

        #endregion
    }
}
