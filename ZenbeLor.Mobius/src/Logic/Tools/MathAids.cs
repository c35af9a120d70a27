/*
 * Holds static numeric helpers for plot data. CropNans removes every x/y pair in which either
 * value is NaN. It counts the good pairs first so that it can allocate exact-size output arrays,
 * then copies them across while keeping their order. MaxValue is a plain linear scan for the
 * largest element.
 */
using System;

using ZenbeLor.Mobius.Nodes;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

using Console = ZenbeLor.Tools.Diagnostics.PConsole;

namespace ZenbeLor.Mobius.Logic.Tools {
  public abstract class MathAids {

    /// <summary>
    /// Creates expunged arrays such that when any xValues[k] or yValues[k] = NaN then 
    /// the corresponding xValuesGood[k] and yValuesGood[k] pair
    /// will be excluded. If all data is good, then xValuesGood = xValues
    /// and yValuesGood = yValues.
    /// </summary>    
    /// <param name="xValues">Original x-axis values.</param>
    /// <param name="yValues">Original y-axis values.</param>
    /// <param name="xValuesGood">Expunged x-axis values.</param>
    /// <param name="yValuesGood">Expunged y-axis values.</param>
    public static void CropNans(
      double[] xValues, double[] yValues, 
      out double[] xValuesGood, out double[] yValuesGood) {
      
      // Both outputs are null whenever the method returns early: on a null input, on zero length,
      // or when no pair is good.
      xValuesGood = null;
      yValuesGood = null;

      if (xValues == null || yValues == null) {
        return;
      }
      // Only the length mismatch throws; the other bad inputs return quietly.
      if (xValues.Length != yValues.Length) {
        throw PDebug.Ex("CropNans", "Array length mismatch");
      }
      if (xValues.Length == 0) {
        PDebug.Tag("CropNans", "Length is zero");
        return;
      }

      // first pass: count of good indicies
      int numGood = 0;
      for (int i = 0; i < xValues.Length; ++i) {
        if (!double.IsNaN(xValues[i]) && !double.IsNaN(yValues[i])) {
          numGood++;
        }
      }
      // With x = {1, NaN, 3} and y = {4, 5, NaN} only the first pair is good, so the outputs
      // become {1} and {4}; if all pairs are bad they stay null.
      if (numGood < 1) { 
          return; 
      }

      // These are always new arrays, even when every pair is good.
      xValuesGood = new double[numGood];
      yValuesGood = new double[numGood];
      // second pass: capture good indicies
      int j = 0;
      for (int i = 0; i < xValues.Length; ++i) {
        if (!double.IsNaN(xValues[i]) && !double.IsNaN(yValues[i])) {
          xValuesGood[j] = xValues[i];
          yValuesGood[j] = yValues[i];
          ++j;
        }
      }
    }

    private double MaxValue(double[] values) {
      if (values == null || values.Length == 0) {
        return double.NaN;
      }

      // A NaN in values[0] is returned as the maximum, since no comparison with NaN is true; later
      // NaNs are skipped for the same reason.
      double max = values[0];
      for (int i = 1; i < values.Length; ++i) {
        if (values[i] > max) {
          max = values[i];
        }
      }
      return max;
    }
  }
}
