// Stand-in for MelviRix.LibPQAnalyzerProxy (the proxy to the maker's native signal-processing library):
// zero crossings and frequency, power and rms values, computed from the caller's samples.
using System.Collections.Generic;

namespace MelviRix.LibPQAnalyzerProxy
{
    public static partial class PQAnalyzerProxy
    {
        /// <summary>
        /// Hysteresis of the zero-crossing detection, relative to the range.
        /// </summary>
        private const double HysteresisRate = 0.001;

        /// <summary>
        /// Every zero crossing (rising and falling) of data: points[k] is the first sample at or past the crossing.
        /// freq comes from the whole cycles between the first and the last crossing of the same direction
        /// (0 with fewer than 3 crossings); firstType is 1 for a rising, 2 for a falling first crossing.
        /// Callers pass isFilter false: no pre-filter is applied.
        /// </summary>
        public static void CalcFreq(bool isFilter, bool isDcOff, double range, uint rate, double[] data, uint len, long[] points, ref double freq, ref int count, ref ushort firstType)
        {
            double mean = 0;
            int meanCnt = 0;
            for (int n = 0; isDcOff && n < len; n++)
            {
                if (!double.IsNaN(data[n]))
                {
                    mean += data[n];
                    meanCnt++;
                }
            }
            mean = meanCnt > 0 ? mean / meanCnt : 0;

            double hysteresis = System.Math.Abs(range) * HysteresisRate;
            List<double> exact = new List<double>();
            int state = 0;
            long upNo = -1, downNo = -1;
            double upPos = 0, downPos = 0, prev = double.NaN;
            count = 0;
            firstType = 0;

            for (int n = 0; n < len; n++)
            {
                double x = data[n] - mean;
                if (double.IsNaN(x))
                {
                    continue;
                }
                if (prev < 0 && x >= 0)
                {
                    upNo = n;
                    upPos = n - x / (x - prev);
                }
                else if (prev >= 0 && x < 0)
                {
                    downNo = n;
                    downPos = n - x / (x - prev);
                }
                prev = x;

                if (x > hysteresis && state <= 0)
                {
                    if (state < 0 && upNo >= 0 && count < points.Length)
                    {
                        firstType = firstType == 0 ? (ushort)1 : firstType;
                        points[count++] = upNo;
                        exact.Add(upPos);
                    }
                    state = 1;
                }
                else if (x < -hysteresis && state >= 0)
                {
                    if (state > 0 && downNo >= 0 && count < points.Length)
                    {
                        firstType = firstType == 0 ? (ushort)2 : firstType;
                        points[count++] = downNo;
                        exact.Add(downPos);
                    }
                    state = -1;
                }
            }

            freq = 0;
            if (count >= 3)
            {
                int cycles = (count - 1) / 2;
                freq = cycles * (double)rate / (exact[2 * cycles] - exact[0]);
            }
        }

        /// <summary>
        /// P (mean of u*i), S by method (0 Urms*Irms, 1 Umn*Irms, 2 Umn*Imn, 3 Udc*Idc) and the U and I values.
        /// Callers pass filterType 0 and no filter: the samples are used as they are.
        /// </summary>
        public static void cal_power(double[] u, double[] i, uint len, int filterType, FilterConnectInfo filterInfo, int method, ref double act, ref double app,
            ref double urms, ref double irms, ref double umn, ref double imn, ref double udc, ref double idc,
            ref double upkplus, ref double upkminus, ref double ipkplus, ref double ipkminus)
        {
            Values(u, len, out urms, out umn, out udc, out upkplus, out upkminus);
            Values(i, len, out irms, out imn, out idc, out ipkplus, out ipkminus);
            act = ActivePower(u, i, len);
            app = ApparentPower(method, urms, irms, umn, imn, udc, idc);
        }

        public static void cal_power_only(double[] u, double[] i, uint len, int filterType, FilterConnectInfo filterInfo, int method, ref double act, ref double app)
        {
            double urms = 0, irms = 0, umn = 0, imn = 0, udc = 0, idc = 0, upkplus = 0, upkminus = 0, ipkplus = 0, ipkminus = 0;
            cal_power(u, i, len, filterType, filterInfo, method, ref act, ref app, ref urms, ref irms, ref umn, ref imn, ref udc, ref idc, ref upkplus, ref upkminus, ref ipkplus, ref ipkminus);
        }

        /// <summary>
        /// The U and I values alone; &lt; 0 when there is nothing to compute.
        /// </summary>
        public static int cal_power_ui(double[] u, double[] i, uint len, int filterType, FilterConnectInfo filterInfo,
            ref double urms, ref double irms, ref double umn, ref double imn, ref double udc, ref double idc,
            ref double upkplus, ref double upkminus, ref double ipkplus, ref double ipkminus)
        {
            if (u == null || i == null || len == 0 || u.Length < len || i.Length < len)
            {
                return -1;
            }
            Values(u, len, out urms, out umn, out udc, out upkplus, out upkminus);
            Values(i, len, out irms, out imn, out idc, out ipkplus, out ipkminus);
            return 0;
        }

        /// <summary>
        /// rms and mean values of a Δ voltage and, with isS, of the Δ current.
        /// </summary>
        public static void cal_delta_ui(bool isS, double[] u, double[] i, uint len, int filterType, FilterConnectInfo filterInfo, ref double urms, ref double irms, ref double umn, ref double imn)
        {
            double dc, pkPlus, pkMinus;
            Values(u, len, out urms, out umn, out dc, out pkPlus, out pkMinus);
            if (isS && i != null)
            {
                Values(i, len, out irms, out imn, out dc, out pkPlus, out pkMinus);
            }
        }

        /// <summary>
        /// rms, mean-rectified value scaled to rms, mean and peaks of the first len samples.
        /// </summary>
        private static void Values(double[] x, uint len, out double rms, out double mn, out double dc, out double pkPlus, out double pkMinus)
        {
            double sum = 0, sumAbs = 0, sumSq = 0;
            pkPlus = double.NaN;
            pkMinus = double.NaN;
            for (int n = 0; n < len; n++)
            {
                sum += x[n];
                sumAbs += System.Math.Abs(x[n]);
                sumSq += x[n] * x[n];
                pkPlus = n == 0 || x[n] > pkPlus ? x[n] : pkPlus;
                pkMinus = n == 0 || x[n] < pkMinus ? x[n] : pkMinus;
            }
            rms = System.Math.Sqrt(sumSq / len);
            mn = sumAbs / len * System.Math.PI / (2 * System.Math.Sqrt(2));
            dc = sum / len;
        }

        private static double ActivePower(double[] u, double[] i, uint len)
        {
            double sum = 0;
            for (int n = 0; n < len; n++)
            {
                sum += u[n] * i[n];
            }
            return sum / len;
        }

        private static double ApparentPower(int method, double urms, double irms, double umn, double imn, double udc, double idc)
        {
            switch (method)
            {
                case 1:
                    return umn * irms;
                case 2:
                    return umn * imn;
                case 3:
                    return udc * idc;
                default:
                    return urms * irms;
            }
        }
    }
}
