// Stands in for NationalInstruments.Analysis.Math (National Instruments Measurement Studio): CurveFit.LinearFit,
// a least-squares line handed on to MathNet.Numerics.
using System;

namespace NationalInstruments.Analysis.Math
{
    public enum FitMethod
    {
        LeastSquares
    }

    public static class CurveFit
    {
        /// <summary>Fits y = slope * x + intercept; residue is the mean squared error. Returns the fitted y values.</summary>
        public static double[] LinearFit(double[] x, double[] y, FitMethod method, out double slope, out double intercept, out double residue)
        {
            var line = MathNet.Numerics.Fit.Line(x, y);
            intercept = line.Item1;
            slope = line.Item2;
            double[] fitted = new double[x.Length];
            residue = 0;
            for (int i = 0; i < x.Length; i++)
            {
                fitted[i] = slope * x[i] + intercept;
                residue += (y[i] - fitted[i]) * (y[i] - fitted[i]) / x.Length;
            }
            return fitted;
        }
    }
}
