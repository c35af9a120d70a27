using System;
using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Logic.Tools
{
  public abstract class MathAids
  {
    /// <summary>
    /// Deletes NaN-pairs from the given xy-arrays.  It copies good data pairs 
    /// into newly allocated arrays that contain exactly the NaN-free data.
    /// If either or both of the x- or y-arrays contain NaNs, it deletes all 
    /// pairs that contain at least one NaN.
    /// The original arrays are not modified.
    /// </summary>
    public static void CropNans(
      double[] xValues,
      double[] yValues,
      out double[] xValuesGood,
      out double[] yValuesGood)
    {
      xValuesGood = null;
      yValuesGood = null;
      if (xValues == null || yValues == null) {
        return;
      }
      if (xValues.Length != yValues.Length) {
        throw PDebug.Ex("CropNans", "Array length mismatch");
      }
      if (xValues.Length == 0) {
        PDebug.Tag("CropNans", "Length is zero");
        return;
      }
      // Count the good points
      int nGood = 0;
      for (int i = 0; i < xValues.Length; ++i) {
        if (!double.IsNaN(xValues[i]) && !double.IsNaN(yValues[i])) {
          ++nGood;
        }
      }
      if (nGood < 1) {
        return;
      }
      // Allocate new arrays
      xValuesGood = new double[nGood];
      yValuesGood = new double[nGood];
      // Copy the good points
      int n = 0;
      for (int i = 0; i < xValues.Length; ++i) {
        if (!double.IsNaN(xValues[i]) && !double.IsNaN(yValues[i])) {
          xValuesGood[n] = xValues[i];
          yValuesGood[n] = yValues[i];
          ++n;
        }
      }
    }

    /// <summary>
    /// Computes the maximum of an array, returns NaN if the array
    /// is null or zero-length.
    /// </summary>
    private double MaxValue(double[] values)
    {
      if (values == null || values.Length == 0) {
        return double.NaN;
      }
      double maxValue = values[0];
      for (int i = 1; i < values.Length; ++i) {
        if (values[i] > maxValue) {
          maxValue = values[i];
        }
      }
      return maxValue;
    }
  }
}
