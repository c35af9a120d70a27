// Stands in for NationalInstruments.Analysis.Dsp.Filters (National Instruments Measurement Studio): the Bessel
// low-pass and high-pass IIR filters, computed here in double precision. The analog Bessel prototype is
// normalised to -3 dB at the cutoff, prewarped and mapped by the bilinear transform to cascaded sections.
using System;
using System.Numerics;

namespace NationalInstruments.Analysis.Dsp.Filters
{
    public abstract class BesselFilter
    {
        // Per section: numerator b0..b2, denominator 1, a1, a2 (first-order sections have b2 = a2 = 0).
        private readonly double[][] sections;
        private readonly double[][] state;

        protected BesselFilter(int order, double samplingFreq, double cutoffFreq, bool highpass)
        {
            if (order < 1 || samplingFreq <= 0 || cutoffFreq <= 0 || cutoffFreq >= samplingFreq / 2)
                throw new ArgumentException("Bessel filter: invalid order or cutoff frequency.");
            double warped = 2 * samplingFreq * System.Math.Tan(System.Math.PI * cutoffFreq / samplingFreq);
            Complex[] poles = PrototypePoles(order);
            sections = new double[(order + 1) / 2][];
            state = new double[sections.Length][];
            int n = 0;
            foreach (Complex p in poles)
            {
                if (p.Imaginary < -1e-6 * p.Magnitude)
                    continue; // conjugate of a pole already taken
                Complex s = highpass ? warped / p : p * warped;
                Complex z = (2 * samplingFreq + s) / (2 * samplingFreq - s);
                bool real = System.Math.Abs(p.Imaginary) <= 1e-6 * p.Magnitude;
                double zero = highpass ? 1 : -1;
                double[] c = real
                    ? new double[] { 1, -zero, 0, -z.Real, 0 }
                    : new double[] { 1, -2 * zero, 1, -2 * z.Real, z.Magnitude * z.Magnitude };
                // unity gain at DC (low-pass) or at Nyquist (high-pass)
                double e = highpass ? -1 : 1;
                double gain = (1 + c[3] * e + c[4]) / (c[0] + c[1] * e + c[2]);
                for (int k = 0; k < 3; k++)
                    c[k] *= gain;
                state[n] = new double[2];
                sections[n++] = c;
            }
        }

        /// <summary>Filters x, carrying the filter history on from the previous call until Reset.</summary>
        public double[] FilterData(double[] x)
        {
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double v = x[i];
                for (int k = 0; k < sections.Length; k++)
                {
                    double[] c = sections[k];
                    double[] w = state[k];
                    double o = c[0] * v + w[0];
                    w[0] = c[1] * v - c[3] * o + w[1];
                    w[1] = c[2] * v - c[4] * o;
                    v = o;
                }
                y[i] = v;
            }
            return y;
        }

        public void Reset()
        {
            foreach (double[] w in state)
                w[0] = w[1] = 0;
        }

        // Roots of the reverse Bessel polynomial, scaled so that |H(j1)| = 1/sqrt(2).
        private static Complex[] PrototypePoles(int n)
        {
            double[] a = new double[n + 1]; // a[k] = (2n-k)! / (2^(n-k) k! (n-k)!), a[n] = 1
            a[n] = 1;
            for (int k = n - 1; k >= 0; k--)
                a[k] = a[k + 1] * (2 * n - k) * (k + 1) / (2.0 * (n - k));
            double scale = System.Math.Pow(a[0], 1.0 / n);
            double[] scaled = new double[n + 1];
            for (int k = 0; k <= n; k++)
                scaled[k] = a[k] / System.Math.Pow(scale, n - k);
            Complex[] roots = MathNet.Numerics.FindRoots.Polynomial(scaled);
            for (int r = 0; r < n; r++)
            {
                Complex z = roots[r];
                for (int it = 0; it < 5; it++) // polish with Newton steps
                {
                    Complex f = scaled[n], d = 0;
                    for (int k = n - 1; k >= 0; k--) { d = d * z + f; f = f * z + scaled[k]; }
                    if (d != Complex.Zero) z -= f / d;
                }
                roots[r] = z * scale;
            }
            double lo = 1e-3, hi = 1e3; // -3 dB frequency of the delay-normalised prototype
            for (int it = 0; it < 200; it++)
            {
                double w = System.Math.Sqrt(lo * hi), mag2 = 1;
                foreach (Complex p in roots)
                    mag2 *= (p.Magnitude * p.Magnitude) / System.Math.Pow((new Complex(0, w) - p).Magnitude, 2);
                if (mag2 > 0.5) lo = w; else hi = w;
            }
            for (int r = 0; r < n; r++)
                roots[r] /= System.Math.Sqrt(lo * hi);
            return roots;
        }
    }

    public class BesselLowpassFilter : BesselFilter
    {
        public BesselLowpassFilter(int order, double samplingFrequency, double cutoffFrequency)
            : base(order, samplingFrequency, cutoffFrequency, false) { }
    }

    public class BesselHighpassFilter : BesselFilter
    {
        public BesselHighpassFilter(int order, double samplingFrequency, double cutoffFrequency)
            : base(order, samplingFrequency, cutoffFrequency, true) { }
    }
}
