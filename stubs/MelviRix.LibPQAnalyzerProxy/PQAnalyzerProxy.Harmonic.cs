// Stand-in for MelviRix.LibPQAnalyzerProxy (the proxy to the maker's native signal-processing library):
// the DFT of a window (FFT by MathNet.Numerics), its amplitude spectrum and each harmonic order.
using System;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace MelviRix.LibPQAnalyzerProxy
{
    public static partial class PQAnalyzerProxy
    {
        public static int harmonic_Init(long time)
        {
            return 0;
        }

        /// <summary>
        /// Spectrum of a window of whole cycles sampled at dataRate: spectrum[k] is the rms of bin k (k / T Hz),
        /// wavPh[k] its phase; harmR/harmI are the rms real and imaginary parts of orders 1, 2, ...
        /// The fundamental is the largest bin up to fdMax. The other arguments select the native options and are not needed here.
        /// </summary>
        public static void harmonic_cal(int chNo, double rate, double fdMax, double[] data, uint len, HARMONIC_CAL_MODE mode, CYCLE_MODE cycleMode, bool isFilter,
            double[] spectrum, double[] harmR, double[] harmI, double[] wavPh, double devLimit, uint dataRate, double calcWidth)
        {
            Complex[] x = Spectrum(data, len);
            for (int k = 0; k <= len / 2 && k < spectrum.Length; k++)
            {
                spectrum[k] = BinRms(x, k);
            }
            for (int k = 0; k <= len / 2 && k < wavPh.Length; k++)
            {
                wavPh[k] = x[k].Phase * 180 / System.Math.PI;
            }

            int maxBin = (int)System.Math.Min(len / 2, double.IsNaN(fdMax) ? 0 : fdMax * len / dataRate);
            int fundBin = 0;
            for (int k = 1; k <= maxBin; k++)
            {
                if (fundBin == 0 || x[k].Magnitude > x[fundBin].Magnitude)
                {
                    fundBin = k;
                }
            }

            for (int h = 1; h <= harmR.Length; h++)
            {
                int k = h * fundBin;
                bool isIn = fundBin > 0 && k <= len / 2;
                harmR[h - 1] = isIn ? x[k].Real * System.Math.Sqrt(2) / len : double.NaN;
                harmI[h - 1] = isIn ? x[k].Imaginary * System.Math.Sqrt(2) / len : double.NaN;
            }
        }

        /// <summary>
        /// Amplitude spectrum (rms per bin, bin k = k * samp_rate / len Hz) and the rms of each order of freq.
        /// </summary>
        public static void CalcHarmonicOnly(ref DATA_ATTR_C attr, double[] data, uint len, double[] fft, double[] haresult, ushort maxOrder, double freq)
        {
            Complex[] x = Spectrum(data, len);
            for (int k = 0; k <= len / 2 && k < fft.Length; k++)
            {
                fft[k] = BinRms(x, k);
            }

            int fundBin = (int)System.Math.Round(freq * len / attr.samp_rate);
            for (int h = 1; h <= maxOrder && h <= haresult.Length; h++)
            {
                haresult[h - 1] = fundBin > 0 && h * fundBin <= len / 2 ? BinRms(x, h * fundBin) : double.NaN;
            }
        }

        /// <summary>
        /// rms, frequency and phase (degrees) of each order of freq. No filter is set (fliterBandType -1): filterOut is the input.
        /// </summary>
        public static void CalcHarmonic(ref DATA_ATTR_C attr, double[] data, uint len, double[] filterOut, double[] harmonicData, double[] harmFreqData,
            double[] harmPhaseData, double[] phaseCloseFilter, double[] phaseOpenFilter, ushort maxOrder, double freq)
        {
            Array.Copy(data, filterOut, len);
            Complex[] x = Spectrum(data, len);

            int fundBin = (int)System.Math.Round(freq * len / attr.samp_rate);
            for (int h = 1; h <= maxOrder; h++)
            {
                int k = h * fundBin;
                bool isIn = fundBin > 0 && k <= len / 2;
                harmonicData[h - 1] = isIn ? BinRms(x, k) : double.NaN;
                harmFreqData[h - 1] = (double)k * attr.samp_rate / len;
                harmPhaseData[h - 1] = isIn ? x[k].Phase * 180 / System.Math.PI : double.NaN;
                phaseCloseFilter[h - 1] = harmPhaseData[h - 1];
                phaseOpenFilter[h - 1] = harmPhaseData[h - 1];
            }
        }

        private static Complex[] Spectrum(double[] data, uint len)
        {
            Complex[] x = new Complex[len];
            for (int n = 0; n < len; n++)
            {
                x[n] = new Complex(data[n], 0);
            }
            Fourier.Forward(x, FourierOptions.Matlab);
            return x;
        }

        /// <summary>
        /// rms of the component in bin k (the mean for k = 0).
        /// </summary>
        private static double BinRms(Complex[] x, int k)
        {
            return k == 0 ? x[0].Magnitude / x.Length : x[k].Magnitude * System.Math.Sqrt(2) / x.Length;
        }
    }
}
