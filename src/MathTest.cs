/*
 * Calls PQAnalyzerProxy to do frequency tracking, cycle detection, power, harmonics and IIR
 * filtering on sampled waveforms. CalcFullSigmaP and CalcFullPosU follow the same path. CalcFreq
 * runs on the pll channel. Its frequency is copied into the caller's reffreq only when at least
 * three cycle points and a positive, non-NaN frequency come back; otherwise the reffreq the caller
 * passed in is reused. The trailing samples are then cut from each phase array and fed to
 * CalcActivePower, or to CalcHarm and CalcPos. Filter_Exec expects a FilterConnectInfo built by
 * Filter_Init.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MelviRix.LibPQAnalyzerProxy;
using MelviRix.Power.Base;
using System.IO;

namespace MelviRix.Power.Math
{
    public class MathTest
    {
        /// <summary>
        /// Returns the sum of the three per-phase active powers over the last cnt samples. It
        /// returns NaN only when reffreq is NaN both before and after the frequency check.
        /// </summary>
        public double CalcFullSigmaP(double[] u1, double[] u2, double[] u3, double[] i1, double[] i2, double[] i3, double[] pll, int sampleRate, bool isDcOff, int cutoff, FilterConnectInfo filterInfo, ref double reffreq)
        {
            long[] cyclePoints = new long[1000];
            double freq = 0;
            int cycleCount = 0;
            UInt16 pllStatus = 0;

            // freq, cycleCount and pllStatus are written through ref, and cyclePoints is filled in
            // place; only freq and cycleCount are used here.
            PQAnalyzerProxy.CalcFreq(false, isDcOff, 50.0, (UInt32)sampleRate, pll, (UInt32)pll.Length, cyclePoints, ref freq, ref cycleCount, ref pllStatus);
            if (cycleCount >= 3 && !double.IsNaN(freq) && freq > 0)
            {
                reffreq = freq;
            }

            // A failed detection leaves reffreq as the caller supplied it, so a previous good
            // frequency keeps the calculation going.
            if (!double.IsNaN(reffreq))
            {
                int length = pll.Length - 1;
                // One cycle's worth of samples, truncated, taken from the end of the data.
                // Example: sampleRate 10000 and reffreq 50 give cnt 200 and fullstart pll.Length -
                // 200, i.e. the last 200 samples. The u and i arrays must be at least as long as
                // pll, or Array.Copy throws.
                int cnt = (int)(sampleRate / reffreq);
                int fullstart = length - cnt + 1;

                double[] halfcycle_u1 = new double[cnt];
                double[] halfcycle_i1 = new double[cnt];
                Array.Copy(u1, fullstart, halfcycle_u1, 0, cnt);
                Array.Copy(i1, fullstart, halfcycle_i1, 0, cnt);

                double p1 = CalcActivePower(halfcycle_u1, halfcycle_i1);

                double[] halfcycle_u2 = new double[cnt];
                double[] halfcycle_i2 = new double[cnt];
                Array.Copy(u2, fullstart, halfcycle_u2, 0, cnt);
                Array.Copy(i2, fullstart, halfcycle_i2, 0, cnt);

                double p2 = CalcActivePower(halfcycle_u2, halfcycle_i2);

                double[] halfcycle_u3 = new double[cnt];
                double[] halfcycle_i3 = new double[cnt];
                Array.Copy(u3, fullstart, halfcycle_u3, 0, cnt);
                Array.Copy(i3, fullstart, halfcycle_i3, 0, cnt);

                double p3 = CalcActivePower(halfcycle_u3, halfcycle_i3);

                return p1 + p2 + p3;
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Same frequency handling as CalcFullSigmaP. It then takes the first harmonic magnitude
        /// and phase of each voltage and combines them in CalcPos.
        /// </summary>
        public double CalcFullPosU(double[] u1, double[] u2, double[] u3, double[] i1, double[] i2, double[] i3, double[] pll, int sampleRate, bool isDcOff, int cutoff, FilterConnectInfo filterInfo, ref double reffreq)
        {
            long[] cyclePoints = new long[1000];
            double freq = 0;
            int cycleCount = 0;
            UInt16 pllStatus = 0;

            PQAnalyzerProxy.CalcFreq(false, isDcOff, 50.0, (UInt32)sampleRate, pll, (UInt32)pll.Length, cyclePoints, ref freq, ref cycleCount, ref pllStatus);
            if (cycleCount >= 3 && !double.IsNaN(freq) && freq > 0)
            {
                reffreq = freq;
            }

            if (!double.IsNaN(reffreq))
            {
                int length = pll.Length - 1;
                int cnt = (int)(sampleRate / reffreq);
                // Grows the window in whole cycles until it holds at least 100 samples. Example:
                // sampleRate 4000 and reffreq 50 give 80, then 160.
                while (cnt < 100)
                {
                    cnt += (int)(sampleRate / reffreq);
                }
                int fullstart = length - cnt + 1;

                int N = 5;
                double[] u = new double[cnt];
                Array.Copy(u1, fullstart, u, 0, cnt);
                double[] harmonicData = new double[N];
                double[] harmPhase = new double[N];
                CalcHarm(u, sampleRate, N, reffreq, out harmonicData, out harmPhase);

                double[] u2_ = new double[cnt];
                Array.Copy(u2, fullstart, u2_, 0, cnt);
                double[] harmonicData2 = new double[N];
                double[] harmPhase2 = new double[N];
                CalcHarm(u2_, sampleRate, N, reffreq, out harmonicData2, out harmPhase2);

                double[] u3_ = new double[cnt];
                Array.Copy(u3, fullstart, u3_, 0, cnt);
                double[] harmonicData3 = new double[N];
                double[] harmPhase3 = new double[N];
                CalcHarm(u3_, sampleRate, N, reffreq, out harmonicData3, out harmPhase3);

                // Only index 0 of each CalcHarm result reaches CalcPos; the other entries up to N
                // are computed but not read here.
                return CalcPos(harmonicData[0], harmonicData2[0], harmonicData3[0], harmPhase[0], harmPhase2[0], harmPhase3[0]);
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Gives the sample counts of the latest half and full cycle, writing the detected
        /// frequency back through freq.
        /// </summary>
        public void CalcCyclePointsCnt(double range, double[] pll, int sampleRate, bool isDcOff, out int half, out int full, ref double freq)
        {
            half = 0;
            full = 0;

            long[] cyclePoints = new long[1000];
            int cycleCount = 0;
            // CalcFreq overwrites freq through ref, so the incoming value is saved for the
            // fallback branch.
            double freq1 = freq;
            UInt16 pllStatus = 0;

            PQAnalyzerProxy.CalcFreq(false, isDcOff, range, (UInt32)sampleRate, pll, (UInt32)pll.Length, cyclePoints, ref freq, ref cycleCount, ref pllStatus);
            if (cycleCount >= 3 && !double.IsNaN(freq) && freq > 0)
            {
                // Spans between the last detected points. Example: points ending 1000, 1100, 1200
                // give half 100 and full 200.
                half = (int)(cyclePoints[cycleCount - 1] - cyclePoints[cycleCount - 2]);
                full = (int)(cyclePoints[cycleCount - 1] - cyclePoints[cycleCount - 3]);
            }
            else
            {
                // Fallback from the nominal frequency. Example: sampleRate 10000 and freq 50 give
                // full 200 and half 100.
                freq = freq1;
                full = (int)(sampleRate / freq);
                half = full / 2;
            }
        }

        /// <summary>
        /// Returns every detected cycle point, or an empty list when fewer than three are found or
        /// the frequency is invalid. The out freq is whatever CalcFreq wrote, even on failure.
        /// </summary>
        public List<long> CalcCyclePoints(double range, double[] pll, int sampleRate, bool isDcOff, out double freq)
        {
            long[] cyclePoints = new long[20000];
            int cycleCount = 0;
            freq = 0;
            List<long> cycleNodes = new List<long>();
            UInt16 pllStatus = 0;

            PQAnalyzerProxy.CalcFreq(false, isDcOff, range, (UInt32)sampleRate, pll, (UInt32)pll.Length, cyclePoints, ref freq, ref cycleCount, ref pllStatus);
            if (cycleCount >= 3 && !double.IsNaN(freq) && freq > 0)
            {
                for (int i = 0; i < cycleCount; i++)
                {
                    cycleNodes.Add(cyclePoints[i]);
                }
            }

            return cycleNodes;
        }

        /// <summary>
        /// Writes one header row, then one row per index of a1. a, a2 and a3 must be at least as
        /// long as a1.
        /// </summary>
        public static void SaveCSV(double[] a, double[] a1, double[] a2, double[] a3, string fullPath)
        {
            FileInfo fi = new FileInfo(fullPath);
            // Directory creation sits outside the try, so an exception here reaches the caller.
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }

            // Any exception while opening or writing the file is caught and dropped, so the caller
            // gets no sign of failure.
            try
            {
                using FileStream fs = new FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                using StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);

                string rowStr = "数据点,半周波点数,整周波点数,频率";
                sw.WriteLine(rowStr);
                for (int j = 0; j < a1.Length; j++)
                {
                    rowStr = a[j].ToString() + "," + a1[j].ToString() + "," + a2[j].ToString() + "," + a3[j].ToString();
                    sw.WriteLine(rowStr);
                }
                sw.Close();
                fs.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the state object for Filter_Exec: depth 0 and two pairs of 12-element arrays.
        /// </summary>
        public FilterConnectInfo Filter_Init()
        {
            FilterConnectInfo filterInfo = new FilterConnectInfo()
            {
                depth = 0,
                w = new double[2][] { new double[12], new double[12] },
                x = new double[2][] { new double[12], new double[12] }
            };

            return filterInfo;
        }

        /// <summary>
        /// Filters dataIn into a new array of equal length.
        /// </summary>
        public void Filter_Exec(int rate, BandType bandType, int cutoff1, int cutoff2, FilterConnectInfo filterInfo, double[] dataIn, out double[] dataOut)
        {
            int sampleCount = dataIn.Length;
            dataOut = new double[sampleCount];
            // One sample per IirFilter call. The w and x arrays of filterInfo go to every call, so
            // whatever the native filter keeps in them carries over between samples and between
            // Filter_Exec calls that share filterInfo.
            int loop = 1;

            int i = 0;
            for (; i < sampleCount; i += loop)
            {
                double[] dataA = new double[loop];
                double[] dataD = new double[loop];
                Array.Copy(dataIn, i, dataD, 0, loop);
                PQAnalyzerProxy.IirFilter(dataD, loop, rate, (ushort)bandType, (uint)cutoff1, (uint)cutoff2, dataA, filterInfo.w[0], filterInfo.w[1], filterInfo.x[0], filterInfo.x[1]);
                Array.Copy(dataA, 0, dataOut, i, loop);
            }
        }

        /// <summary>
        /// Returns only the active power; repS is discarded.
        /// </summary>
        public double CalcActivePower(double[] arrU, double[] arrI)
        {
            // Starts at NaN, so NaN is returned unless cal_power_only writes repP.
            double repP = double.NaN;
            double repS = double.NaN;
            PQAnalyzerProxy.cal_power_only(arrU, arrI, (uint)arrU.Length, 0, null, 0, ref repP, ref repS);
            return repP;
        }

        /// <summary>
        /// Both out arrays have maxOrder entries, filled by CalcHarmonic.
        /// </summary>
        public void CalcHarm(double[] dataIn, int sampleRate, int maxOrder, double freq, out double[] harmonicData, out double[] harmPhaseData)
        {
            uint uSampleRate = (uint)sampleRate;
            // fd_frq_max is 1.4 times the given frequency, e.g. 50 gives 70. fliterBandType -1 is
            // passed with zero cutoffs.
            DATA_ATTR_C attr = new DATA_ATTR_C()
            {
                samp_rate = uSampleRate,
                fd_frq_max = (uint)(freq * 1.4),
                fd_dev_lmt = 10.0,
                harmonic_cal_width = 0.2,
                fliterBandType = -1,
                fliterCutoff1 = 0,
                fliterCutoff2 = 0
            };

            double[] arrFliterOut = new double[dataIn.Length];
            harmonicData = new double[maxOrder];
            double[] harmFreqData = new double[maxOrder];
            harmPhaseData = new double[maxOrder]; //实际用
            double[] harmPhaseData_closeFliter = new double[maxOrder]; //实际未用
            double[] harmPhaseData_openFliter = new double[maxOrder]; //实际未用
            PQAnalyzerProxy.CalcHarmonic(ref attr, dataIn, (uint)dataIn.Length, arrFliterOut,
                harmonicData, harmFreqData, harmPhaseData, harmPhaseData_closeFliter, harmPhaseData_openFliter, (UInt16)maxOrder, freq);
        }

        /// <summary>
        /// Sets phase 1 as the 0° reference and places phases 2 and 3 by their angles relative to
        /// it, shifted by 120° and 240°. It averages the three as phasors and returns the
        /// magnitude.
        /// </summary>
        public double CalcPos(double u1, double u2, double u3, double phi1, double phi2, double phi3)
        {
            double phi12 = PowerAnalyzer.CalcPhase(phi1, phi2);

            double phi13 = PowerAnalyzer.CalcPhase(phi1, phi3);

            // Example: u1 = u2 = u3 = 230. If CalcPhase yields 120 for phi12 and 240 for phi13,
            // every cosine is 1 and every sine is 0, so real is 230, imag is 0 and the result is
            // 230.
            double real = u1 + u2 * System.Math.Cos((phi12 - 120) * System.Math.PI / 180) + u3 * System.Math.Cos((phi13 - 240) * System.Math.PI / 180);
            real = real / 3;

            double imag = u2 * System.Math.Sin((phi12 - 120) * System.Math.PI / 180) + u3 * System.Math.Sin((phi13 - 240) * System.Math.PI / 180);
            imag = imag / 3;

            double pos = System.Math.Sqrt(real * real + imag * imag);

            return pos;
        }
    }
}
