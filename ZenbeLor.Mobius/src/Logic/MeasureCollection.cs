/*
 * Keeps an ordered list of Measure objects that callers add, delete by position, and fetch either
 * as the stored instance or as a clone. Cloning the collection also clones every measure, so the
 * copy shares no Measure with the original. An out-of-range position raises the exception built by
 * PDebug.Ex, while a null measure is reported through PDebug.Tag and ignored.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// MeasureCollection is a collection of Measure objects.
    /// </summary>
    public class MeasureCollection : ICloneable
    {
        /// <summary>
        /// Created empty by the constructor and replaced only in Clone, so it is never null in the
        /// code here.
        /// </summary>
        List<Measure> measures;

        public MeasureCollection()
        {
            measures = new List<Measure>();
        }

        #region ICloneable Members

        /// <summary>
        /// Clone all of the measures stored in this collection.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            MeasureCollection newMC = new MeasureCollection();

            // Presized to the source count; each measure is cloned in the same order.
            newMC.measures = new List<Measure>(measures.Count);
            for (int i = 0; i < measures.Count; i++)
            {
                newMC.measures.Add((Measure)measures[i].Clone());
            }

            return newMC;
        }

        #endregion

        #region Public Methods

        public int NumMeasures
        {
            get
            {
                return measures.Count;
            }
        }

        public void AddMeasure(Measure newMeasure)
        {
            if (newMeasure == null)
            {
                // The measure is reported and dropped, so NumMeasures is unchanged.
                PDebug.Tag(this, "Can't add null measure.");
                return;
            }

            measures.Add(newMeasure);
        }

        public void DeleteMeasure(int index)
        {
            if (index < 0 || index >= measures.Count)
                throw PDebug.Ex(this, string.Format("Can't get measure - none exists at position: {0}", index));

            // List.Remove deletes the first element equal to measures[index]. If an equal measure
            // sits earlier in the list, that earlier one is the one removed.
            measures.Remove(measures[index]);
        }

        /// <summary>
        /// Returns a reference to a given measure.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Measure GetMeasure_ref(Int32 index)
        {
            if (index < 0 || index >= measures.Count)
                throw PDebug.Ex(this, string.Format("Can't get measure - none exists at position: {0}", index));
         
            // Changes made through this reference change the stored measure.
            return measures[index];
        }

        /// <summary>
        /// Returns a copy of the given measure.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Measure GetMeasure_cpy(Int32 index)
        {
            if (index < 0 || index >= measures.Count)
                throw PDebug.Ex(this, string.Format("Can't get measure - none exists at position: {0}", index));

            // Edits to the returned clone leave the collection unchanged.
            return (Measure)measures[index].Clone();
        }

        public void PrintMeasures()
        {
            if (measures == null)
            {
                return;
            }

            // For each measure, prints its name. Then, for each channel, it prints the channel
            // index with its x cursor values on one line, followed by its y cursor values.
            for (int m = 0; m < NumMeasures; m++)
            {
                Console.WriteLine(measures[m].Name);
                for (int c = 0; c < measures[m].NumChannels; c++)
                {
                    Console.Write(c.ToString() + "\t");
                    for (int x = 0; x < measures[m].NumXCursors; x++)
                    {
                        Console.Write(measures[m].GetXCursor(c, x).ToString() + "\t");
                    }
                    Console.WriteLine();
                    for (int y = 0; y < measures[m].NumYCursors; y++)
                    {
                        Console.Write(measures[m].GetYCursor(c, y).ToString() + "\t");
                    }
                }
                Console.WriteLine();
            }
        }
        #endregion

        #region Unit Tests
        [TestFixture]
        public class TestFixture_Measures
        {
            [Test]
            public void Constructor()
            {
                MeasureCollection measures = new MeasureCollection();
                // Adds one measure and prints it; nothing is asserted.
                measures.AddMeasure(new Measure("fiber volley amplitude", EPMeasures.MeasureTypes.AmplitudePeakToPeak, 3, true, double.NaN, double.NaN));
                measures.PrintMeasures();
            }
        }
        #endregion
    }
}
