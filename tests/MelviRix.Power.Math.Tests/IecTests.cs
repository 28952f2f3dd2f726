/*
 * Runs PowerAnalyzer in IEC mode over back-to-back windows of 20000 samples, smoothing between
 * them. The checks cover window placement, harmonic and interharmonic groups and subgroups, THD
 * variants, power factor, the 1.5 s and 3 s values, tag data and auto mode at 60 Hz.
 */
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class IecTests
    {
        /// <summary>
        /// 10 cycles at 50 Hz, 12 at 60 Hz.
        /// </summary>
        private const int Window = Wave.Rate / 5;

        /// <summary>
        /// IEC mode: windows one after the other from startNo 5, SmoothHelper.SetSmoothData between them.
        /// </summary>
        private static List<AnalyzeData> Run(int iecMode, int windows, double[] u, double[] i)
        {
            Wave.Store(Wave.Rate, u, i);
            Bench bench = new Bench(1);
            bench.Param.IsIECMode = true;
            bench.Param.IecMode = iecMode;
            // The shared smoothing data is set up with this bench before any window, since
            // SetSmoothData follows each one.
            SmoothData.Instance.Setup(bench.System, bench.Functions);
            bench.Start();

            List<AnalyzeData> list = new List<AnalyzeData>();
            long startNo = 5;
            for (int t = 0; t < windows; t++)
            {
                // Each call offers 10 % more samples than a window holds. ElementSourseArr reports
                // the window actually used.
                AnalyzeData data = bench.Analyze(startNo, Window + Window / 10, t);
                SmoothHelper.SetSmoothData(data);
                list.Add(data);
                // The next window starts right after the last one's end.
                startNo = data.ElementSourseArr[0].EndDataNo + 1;
            }
            return list;
        }

        [Fact]
        public void IecWindowsGroupsAndSmoothedValues()
        {
            // from the 6th window (sample 102000) U5 goes from 11.5 V to 23 V and I3 from 0.5 A to 1 A
            int count = 23 * Window;
            // Order 1.5 adds a 75 Hz interharmonic of 2 V.
            double[] u = Wave.Sine(count, Wave.Rate, 230, 50, Wave.HalfSample, 0, (5, 11.5), (1.5, 2.0));
            // Its phase matches the 5th in u, so from sample 102000 the 5th becomes 23 V.
            double[] u5 = Wave.Sine(count, Wave.Rate, 11.5, 250, 5 * Wave.HalfSample);
            // The current's 15th, 21st and 4.1 orders are 750 Hz, 1050 Hz and 205 Hz.
            double[] i = Wave.Sine(count, Wave.Rate, 5, 50, Wave.HalfSample - 30, 0, (3, 0.5), (15, 0.2), (21, 0.1), (4.1, 0.3));
            double[] i3 = Wave.Sine(count, Wave.Rate, 0.5, 150, 3 * (Wave.HalfSample - 30));
            // 102000 = 2000 + 5 * 20000 is where window 5 begins.
            for (int n = 102000; n < count; n++)
            {
                u[n] += u5[n];
                i[n] += i3[n];
            }
            List<AnalyzeData> list = Run(50, 21, u, i);

            for (int t = 0; t < list.Count; t++)
            {
                // With startNo 5, the first window begins at sample 2000 and each next one exactly
                // Window later.
                Assert.Equal(2000 + t * Window, list[t].ElementSourseArr[0].StartDataNo);
                Assert.Equal(2000 + (t + 1) * Window - 1, list[t].ElementSourseArr[0].EndDataNo);
            }

            HarmonicData h = list[0].Harmonics[0];
            InterHarmonicData ih = list[0].InterHarmonics[0];
            Assert.Equal(11.50, h.U[4], 2);
            Assert.Equal(11.50, h.UHarmGroup[4], 2);
            Assert.Equal(11.50, h.UHarmSubGroup[4], 2);
            // In the 5 Hz bins, index k is (k + 1) * 5 Hz, so index 14 is 75 Hz. Interharmonic
            // group 0 lies between orders 1 and 2.
            Assert.Equal(2.00, ih.U5[14], 2);
            Assert.Equal(2.00, ih.UIHarmGroup[0], 2);
            Assert.Equal(2.00, ih.UIHarmSubGroup[0], 2);
            Assert.Equal(0.0, ih.UIHarmGroup[1], 2);
            // the group of order 1 and 2 take half of the 75 Hz bin; the subgroups none
            Assert.Equal(System.Math.Sqrt(11.5 * 11.5 + 2) / System.Math.Sqrt(230 * 230 + 2) * 100, h.UThdg, 3);
            // The subgroup THD sees only the 5th: 11.5 / 230 = 5 %.
            Assert.Equal(5.000, h.UThds, 3);
            // Orders 15 and 21 lie in 14..40. Only 21 is in the odd range 21..39, so IPOHC is 0.1
            // A.
            Assert.Equal(System.Math.Sqrt(0.2 * 0.2 + 0.1 * 0.1), h.IPWHC, 4);
            Assert.Equal(0.1, h.IPOHC, 4);
            Assert.Equal(995.9, list[0].Powers[0].p.Pt, 1);
            Assert.Equal(230 * 5 * System.Math.Cos(System.Math.PI / 6) / (System.Math.Sqrt(230 * 230 + 11.5 * 11.5 + 4) * System.Math.Sqrt(25 + 0.25 + 0.04 + 0.01 + 0.09)), list[0].Powers[0].p.PFt, 4);

            // 3 s values: the rms of the last 15 windows; 1.5 s values: exponential towards the new value
            Assert.Equal(System.Math.Sqrt((10 * 23.0 * 23 + 5 * 11.5 * 11.5) / 15), list[14].Harmonics[0].Ut3s[4], 3);
            // All three 3 s values agree because the 5th lies wholly in its group and subgroup.
            Assert.Equal(list[14].Harmonics[0].Ut3s[4], list[14].Harmonics[0].UHarmGt3s[4], 3);
            Assert.Equal(list[14].Harmonics[0].Ut3s[4], list[14].Harmonics[0].UHarmSGt3s[4], 3);
            // From window 5 the THD is 23 / 230 = 10 %, before it 5 %.
            Assert.Equal(System.Math.Sqrt((10 * 10.0 * 10 + 5 * 5.0 * 5) / 15), list[14].Harmonics[0].UThdsgt3s, 3);
            // 205 Hz lies in the interharmonic group of order 4, not in its subgroup; the 1.5 s values start at the first window
            Assert.Equal(0.3, list[4].InterHarmonics[0].IIHarmGt[3], 3);
            // Index 9 of the 5 Hz bins is 50 Hz.
            Assert.Equal(5.0, list[0].InterHarmonics[0].I5t[9], 3);
            // Windows 5 to 19 are all at 23 V.
            Assert.Equal(23.0, list[19].Harmonics[0].Ut3s[4], 3);
            Assert.Equal(0.5, list[4].Harmonics[0].It[2], 3);
            // It holds the 1.5 s values from window 5, the first at 1 A.
            double[] it = list.Skip(5).Select(d => d.Harmonics[0].It[2]).ToArray();
            Assert.True(it.Zip(it.Skip(1), (a, b) => b > a).All(b => b));
            // The gap to 1 A shrinks by 7.012 / 8.012 ≈ 0.875 each window. After 16 windows
            // (window 20) that gives 1 - 0.5 * 0.1185 ≈ 0.941.
            Assert.Equal(1.0 - 0.5 * System.Math.Pow(7.012 / 8.012, 16), it[15], 3);
            // Windows 6 to 20 all hold 10 % THD.
            Assert.Equal(10.00, list[20].Harmonics[0].Uthdt3s, 2);
        }

        [Fact]
        public void FifthHarmonicCurrentPhaseAndTotalPowerTags()
        {
            // I5 lies 150° from 5 x U1: P5 = 23 V * 1 A * cos 150° lowers the total
            double[] u = Wave.Sine(2 * Window, Wave.Rate, 230, 50, 20, 0, (5, 23));
            // The current lags U1 by 30°, and the 5th sits at 5 * 20° + 150° = 250°.
            double[] i = Wave.Sine(2 * Window, Wave.Rate, 5, 50, -10);
            double[] i5 = Wave.Sine(2 * Window, Wave.Rate, 1, 250, 5 * 20 + 150);
            AnalyzeData data = Run(50, 1, u, i.Zip(i5, (a, b) => a + b).ToArray())[0];
            List<TagInfo> tags = data.MakeTags();
            byte[] buffer = new byte[tags.Count * 8];
            // Provider fails the test if a tag's status is set twice.
            data.MakeData(new Provider(), buffer);
            // 995.9 + 23 * cos 150° = 995.9 - 19.9 ≈ 976.0 W.
            double total = 230 * 5 * System.Math.Cos(System.Math.PI / 6) + 23 * System.Math.Cos(5 * System.Math.PI / 6);

            Assert.Equal(150.0, System.BitConverter.ToDouble(buffer, tags.Single(t => t.Name == "H1:PhiI5U1").Index * 8), 1);
            Assert.Equal(total, System.BitConverter.ToDouble(buffer, tags.Single(t => t.Name == "H1:P_Total").Index * 8), 1);
            Assert.Equal(total, System.BitConverter.ToDouble(buffer, tags.Single(t => t.Name == "H1:Pt1.5s_T").Index * 8), 1);
        }

        [Fact]
        public void AutoModeTakesTwelveCyclesAt60Hz()
        {
            // 0.108° is half a sample at 60 Hz and 100 kHz (0.5 * 360 * 60 / 100000).
            double[] u = Wave.Sine(3 * Window, Wave.Rate, 230, 60, 0.108);
            // IecMode 0 leaves the analyzer to find the 60 Hz itself.
            List<AnalyzeData> list = Run(0, 2, u, Wave.Sine(3 * Window, Wave.Rate, 5, 60, 0.108, 0, (2, 0.5)));

            Assert.Equal(60, list[0].FreqMode);
            // Window samples hold 12 cycles of 60 Hz.
            Assert.Equal(Window, list[0].ElementSourseArr[0].EndDataNo - list[0].ElementSourseArr[0].StartDataNo + 1);
            Assert.Equal(list[0].ElementSourseArr[0].EndDataNo + 1, list[1].ElementSourseArr[0].StartDataNo);
            // Group index 1 is order 2, the 0.5 A added to the current.
            Assert.Equal(0.5, list[0].Harmonics[0].IHarmGroup[1], 3);
            Assert.Equal(5.0, list[0].Harmonics[0].I[0], 3);
        }
    }
}
