// Stand-in for MelviRix.LibPQAnalyzerProxy (the proxy to the maker's native signal-processing library):
// the IEC 61000-4-15 flickermeter at 10 kHz, its filter states kept in the caller's SFilterParam arrays.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace MelviRix.LibPQAnalyzerProxy
{
    public static partial class PQAnalyzerProxy
    {
        private const int FlickRate = 10000;

        /// <summary>
        /// Time constant (s) of the mean level that the input is normalised by.
        /// </summary>
        private const double FlickMeanTime = 60.0;

        private static readonly Dictionary<int, Flickermeter> flickermeters = new Dictionary<int, Flickermeter>();

        /// <summary>
        /// Digital sections of one flickermeter and the scale of its output.
        /// </summary>
        private class Flickermeter
        {
            public double[][] HighPass;
            public double[][] LowPass;
            public double[][] Weighting;
            public double[][] Smoothing;
            public double Scale;
        }

        /// <summary>
        /// Prepares the flickermeter of freq (0 50Hz, 1 60Hz) and vol (0 120V lamp, 1 230V lamp).
        /// </summary>
        public static void InitFlick(int freq, int vol)
        {
            lock (flickermeters)
            {
                if (!flickermeters.ContainsKey(2 * freq + vol))
                {
                    flickermeters[2 * freq + vol] = CreateFlickermeter(freq, vol);
                }
            }
        }

        /// <summary>
        /// Instantaneous flicker sensation of each sample: normalise by the mean level, square, high-pass 0.05Hz,
        /// 6th-order Butterworth low-pass 35Hz (42Hz at 60Hz), lamp-eye weighting, square, low-pass 300ms, scale.
        /// The in/out arrays hold the filter states between calls.
        /// </summary>
        public static void GetPinst2(double[] dataIn, uint len, double[] dataOut, int freq, int vol,
            double[] inFilter1, double[] outFilter1, double[] inFilter2, double[] outFilter2,
            double[] inFilter3, double[] outFilter3, double[] inFilter4, double[] outFilter4,
            double[] inFilterUn, double[] outFilterUn)
        {
            InitFlick(freq, vol);
            Flickermeter meter;
            lock (flickermeters)
            {
                meter = flickermeters[2 * freq + vol];
            }

            if (outFilterUn[0] == 0 && len > 0)
            {
                // first block: its mean square is the starting level, and the high-pass starts settled on it
                for (int n = 0; n < len; n++)
                {
                    outFilterUn[0] += dataIn[n] * dataIn[n] / len;
                }
                inFilter1[0] = -meter.HighPass[0][0];
            }

            for (int n = 0; n < len; n++)
            {
                double square = dataIn[n] * dataIn[n];
                outFilterUn[0] += (square - outFilterUn[0]) / (FlickMeanTime * FlickRate);
                double v = Cascade(square / outFilterUn[0], meter.HighPass, inFilter1, outFilter1);
                v = Cascade(v, meter.LowPass, inFilter2, outFilter2);
                v = Cascade(v, meter.Weighting, inFilter3, outFilter3);
                v = Cascade(v * v, meter.Smoothing, inFilter4, outFilter4);
                dataOut[n] = v * meter.Scale;
            }
        }

        /// <summary>
        /// Pst of the Pinst values by the multipoint method of IEC 61000-4-15.
        /// </summary>
        public static void GetPst(double[] data, uint len, ref double pst)
        {
            if (len == 0)
            {
                pst = double.NaN;
                return;
            }

            double[] sorted = new double[len];
            Array.Copy(data, sorted, len);
            Array.Sort(sorted);

            Func<double, double> p = x =>
            {
                double pos = (1 - x / 100) * (len - 1);
                int low = (int)System.Math.Floor(pos);
                int high = System.Math.Min(low + 1, (int)len - 1);
                return sorted[low] + (sorted[high] - sorted[low]) * (pos - low);
            };

            double p1s = (p(0.7) + p(1) + p(1.5)) / 3;
            double p3s = (p(2.2) + p(3) + p(4)) / 3;
            double p10s = (p(6) + p(8) + p(10) + p(13) + p(17)) / 5;
            double p50s = (p(30) + p(50) + p(80)) / 3;
            pst = System.Math.Sqrt(0.0314 * p(0.1) + 0.0525 * p1s + 0.0657 * p3s + 0.28 * p10s + 0.08 * p50s);
        }

        private static Flickermeter CreateFlickermeter(int freq, int vol)
        {
            // analog sections {B2, B1, B0, A2, A1, A0}
            double[][] highPass = { new[] { 0, 1, 0, 0, 1, 2 * System.Math.PI * 0.05 } };

            double wl = 2 * System.Math.PI * (freq == 1 ? 42 : 35);
            List<double[]> lowPass = new List<double[]>();
            foreach (double q in new[] { 0.5176, 0.7071, 1.9319 })
            {
                lowPass.Add(new[] { 0, 0, wl * wl, 1, wl / q, wl * wl });
            }

            double twoPi = 2 * System.Math.PI;
            double k = vol == 0 ? 1.6357 : 1.74802;
            double l = twoPi * (vol == 0 ? 4.167375 : 4.05981);
            double w1 = twoPi * (vol == 0 ? 9.077169 : 9.15494);
            double w2 = twoPi * (vol == 0 ? 2.939902 : 2.27979);
            double w3 = twoPi * (vol == 0 ? 1.394468 : 1.22535);
            double w4 = twoPi * (vol == 0 ? 17.31512 : 21.9);
            double[][] weighting =
            {
                new[] { 0, k * w1, 0, 1, 2 * l, w1 * w1 },
                new[] { 0, 1 / w2, 1, 1 / (w3 * w4), 1 / w3 + 1 / w4, 1 }
            };
            double[][] smoothing = { new[] { 0, 0, 1.0, 0, 0.3, 1 } };

            // 8.8Hz sinusoidal modulation of dU/U = 0.25% (peak to peak) gives a Pinst maximum of 1
            double m = 0.0025 / 2;
            double wm = twoPi * 8.8;
            double gain = Gain(highPass, wm) * Gain(lowPass.ToArray(), wm) * Gain(weighting, wm);

            return new Flickermeter()
            {
                HighPass = Digital(highPass),
                LowPass = Digital(lowPass.ToArray()),
                Weighting = Digital(weighting),
                Smoothing = Digital(smoothing),
                Scale = 1 / (2 * m * m * gain * gain * (1 + Gain(smoothing, 2 * wm)))
            };
        }

        private static double[][] Digital(double[][] analog)
        {
            double[][] sections = new double[analog.Length][];
            for (int s = 0; s < analog.Length; s++)
            {
                double[] a = analog[s];
                sections[s] = Bilinear(FlickRate, a[0], a[1], a[2], a[3], a[4], a[5]);
            }
            return sections;
        }

        private static double Gain(double[][] analog, double w)
        {
            Complex s = new Complex(0, w);
            Complex h = Complex.One;
            foreach (double[] a in analog)
            {
                h *= (a[0] * s * s + a[1] * s + a[2]) / (a[3] * s * s + a[4] * s + a[5]);
            }
            return h.Magnitude;
        }
    }
}
