// Stand-in for MelviRix.LibPQAnalyzerProxy (the proxy to the maker's native signal-processing library):
// IIR filters whose state lives in the caller's arrays, so that a block and sample by sample give the same output.
namespace MelviRix.LibPQAnalyzerProxy
{
    public static partial class PQAnalyzerProxy
    {
        /// <summary>
        /// Q of the two sections of a 4th-order Butterworth filter.
        /// </summary>
        private static readonly double[] Butterworth4Q = { 0.5412, 1.3066 };

        /// <summary>
        /// 4th-order Butterworth low-pass (cutoff1), high-pass (cutoff1) or band-pass (cutoff1 to cutoff2).
        /// Low-pass state: w0, w1; high-pass state: x0, x1.
        /// </summary>
        public static void IirFilter(double[] dataIn, int len, int rate, ushort bandType, uint cutoff1, uint cutoff2, double[] dataOut, double[] w0, double[] w1, double[] x0, double[] x1)
        {
            double[][] lowPass = new double[Butterworth4Q.Length][];
            double[][] highPass = new double[Butterworth4Q.Length][];
            for (int s = 0; s < Butterworth4Q.Length; s++)
            {
                // cutoffs pre-warped for the bilinear transform: gain 1/sqrt2 at each cutoff
                double wc = 2.0 * rate * System.Math.Tan(System.Math.PI * (bandType == (ushort)BandType.BandPass ? cutoff2 : cutoff1) / rate);
                lowPass[s] = Bilinear(rate, 0, 0, wc * wc, 1, wc / Butterworth4Q[s], wc * wc);
                wc = 2.0 * rate * System.Math.Tan(System.Math.PI * cutoff1 / rate);
                highPass[s] = Bilinear(rate, 1, 0, 0, 1, wc / Butterworth4Q[s], wc * wc);
            }

            for (int n = 0; n < len; n++)
            {
                double v = dataIn[n];
                if (bandType != (ushort)BandType.LowPass)
                {
                    v = Cascade(v, highPass, x0, x1);
                }
                if (bandType != (ushort)BandType.HighPass)
                {
                    v = Cascade(v, lowPass, w0, w1);
                }
                dataOut[n] = v;
            }
        }

        /// <summary>
        /// Digital biquad {b0, b1, b2, a1, a2} of the analog (B2 s^2 + B1 s + B0) / (A2 s^2 + A1 s + A0) by the bilinear transform.
        /// </summary>
        private static double[] Bilinear(double rate, double b2, double b1, double b0, double a2, double a1, double a0)
        {
            double k = 2 * rate;
            double a = a2 * k * k + a1 * k + a0;
            return new double[]
            {
                (b2 * k * k + b1 * k + b0) / a,
                (2 * b0 - 2 * b2 * k * k) / a,
                (b2 * k * k - b1 * k + b0) / a,
                (2 * a0 - 2 * a2 * k * k) / a,
                (a2 * k * k - a1 * k + a0) / a
            };
        }

        /// <summary>
        /// One sample through biquad sections in transposed direct form II; section s keeps its state in s1[s], s2[s].
        /// </summary>
        private static double Cascade(double v, double[][] sections, double[] s1, double[] s2)
        {
            for (int s = 0; s < sections.Length; s++)
            {
                double[] c = sections[s];
                double y = c[0] * v + s1[s];
                s1[s] = c[1] * v - c[3] * y + s2[s];
                s2[s] = c[2] * v - c[4] * y;
                v = y;
            }
            return v;
        }
    }
}
