using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Power.Base;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class HFTests
    {
        /// <summary>
        /// 20000 samples, 0.2 s at 100 kHz: 10 cycles at 50 Hz or 12 at 60 Hz.
        /// </summary>
        private const int Window = Wave.Rate / 5;

        private static HFAnalyzer Start(Bench bench, double freq)
        {
            // The shared smoothing data must be set up with this bench before SetHFSmoothData uses
            // it.
            SmoothData.Instance.Setup(bench.System, bench.Functions);
            HFAnalyzer analyzer = new HFAnalyzer();
            analyzer.Setup(bench.Param, bench.System, bench.Elements, bench.Monitor);
            analyzer.SetFunctionList(bench.Functions);
            Assert.False(analyzer.GetInitFlg());
            analyzer.SetFreqAndVols(new[] { 230.0 }, new[] { freq });
            Assert.True(analyzer.GetInitFlg());
            return analyzer;
        }

        [Fact]
        public void BandsOf200HzFrom2100Hz()
        {
            // U: 23 V 5th, 0.2 V at 2150 Hz, 1 V at 4100 Hz in the first window, 2 V in the second; I: 0.1 A at 6300 Hz
            double[] u = Wave.Sine(2 * Window, Wave.Rate, 230, 50, 0, 0, (5, 23.0), (43, 0.2), (82, 1.0));
            // Orders 43 and 82 of 50 Hz are 2150 Hz and 4100 Hz. This 4100 Hz wave has the same
            // phase 0, so in the second window it adds to 2 V.
            double[] u2 = Wave.Sine(2 * Window, Wave.Rate, 1.0, 4100, 0);
            for (int n = Window; n < 2 * Window; n++)
            {
                u[n] += u2[n];
            }
            // The 126th order of the current is 6300 Hz at 0.1 A.
            Wave.Store(Wave.Rate, u, Wave.Sine(2 * Window, Wave.Rate, 5, 50, -30, 0, (126, 0.1)));
            Bench bench = new Bench(1);
            HFAnalyzer analyzer = Start(bench, 50);

            List<HFAnalyzeData> list = new List<HFAnalyzeData>();
            for (int t = 0; t < 2; t++)
            {
                HFAnalyzeData data;
                bool pinstUpdated, switchUpdated;
                Assert.True(analyzer.AnalyzeHFData(FilterDataModel.Instance, t * Window, Window, t, out data, out pinstUpdated, out switchUpdated));
                // The results of each window feed the smoothed values of the next one.
                SmoothHelper.SetHFSmoothData(data);
                list.Add(data);
            }

            HFHarmonicData hf = list[0].HFHarmonics[0];
            Assert.Equal(2100, hf.HfFirst);
            // 35 bands of 200 Hz from 2100 Hz end at 2100 + 34 * 200 = 8900 Hz. Band k sits at
            // 2100 + 200k, and 2150 Hz lands in band 0.
            Assert.Equal(35, hf.HfNum);
            Assert.Equal(0.200, hf.UHF[0], 3);
            Assert.Equal(1.00, hf.UHF[(4100 - 2100) / 200], 3);
            Assert.Equal(0.0, hf.UHF[(3900 - 2100) / 200], 3);
            // The bands next to 4100 Hz stay empty.
            Assert.Equal(0.0, hf.UHF[(4300 - 2100) / 200], 3);
            Assert.Equal(0.100, hf.IHF[(6300 - 2100) / 200], 4);
            Assert.Equal(0.0, hf.IHF[(6100 - 2100) / 200], 4);
            Assert.Equal(50.0, hf.Pllf);
            Assert.Equal(230.0, hf.Ufnd, 2);
            Assert.Equal(System.Math.Sqrt(230 * 230 + 23 * 23), hf.UTotal, 2);

            HFHarmonicData next = list[1].HFHarmonics[0];
            Assert.Equal(2.00, next.UHF[10], 3);
            // UHFt3s combines the 1 V and 2 V windows as an rms, √2.5 ≈ 1.581.
            Assert.Equal(System.Math.Sqrt((1.0 + 4.0) / 2), next.UHFt3s[10], 3);
            Assert.Equal(0.100, next.IHFt[21], 4);

            List<TagInfo> tags = list[1].MakeTags();
            // Eight extra 0xAA bytes show whether MakeData writes past tags.Count * 8.
            byte[] buffer = Enumerable.Repeat((byte)0xAA, tags.Count * 8 + 8).ToArray();
            list[1].MakeData(buffer);
            Assert.Equal(0xAA, buffer[tags.Count * 8]);
            // The tag's Index times 8 is its byte offset in the buffer.
            int band = tags.Single(t => t.Name == "HF_E1:UHF_4100").Index;
            Assert.Equal(next.UHF[10], System.BitConverter.ToDouble(buffer, band * 8));
        }

        [Fact]
        public void BandsStartAt2500HzAt60Hz()
        {
            // The 75th order of 60 Hz is 4500 Hz.
            Wave.Store(Wave.Rate, Wave.Sine(Window, Wave.Rate, 230, 60, 0, 0, (75, 1.0)), Wave.Sine(Window, Wave.Rate, 5, 60, 0));
            HFAnalyzeData data;
            bool pinstUpdated, switchUpdated;
            Assert.True(Start(new Bench(1), 60).AnalyzeHFData(FilterDataModel.Instance, 0, Window, 0, out data, out pinstUpdated, out switchUpdated));

            Assert.Equal(60, data.FreqMode);
            Assert.Equal(2500, data.HFHarmonics[0].HfFirst);
            // 33 bands from 2500 Hz also end at 8900 Hz, and 4500 Hz is band 10.
            Assert.Equal(33, data.HFHarmonics[0].HfNum);
            Assert.Equal(1.00, data.HFHarmonics[0].UHF[(4500 - 2500) / 200], 3);
        }

        [Fact]
        public void NoResultOutside42To69Hz()
        {
            Wave.Store(Wave.Rate, Wave.Sine(Window, Wave.Rate, 230, 50, 0), Wave.Sine(Window, Wave.Rate, 5, 50, 0));
            HFAnalyzeData data;
            bool pinstUpdated, switchUpdated;

            // The stored wave is 50 Hz. The result is refused because of the 30 Hz handed to
            // SetFreqAndVols.
            Assert.False(Start(new Bench(1), 30).AnalyzeHFData(FilterDataModel.Instance, 0, Window, 0, out data, out pinstUpdated, out switchUpdated));
            Assert.False(data.CanCalcHFHarmonics);
            Assert.All(data.HFHarmonics[0].UHF, v => Assert.True(double.IsNaN(v)));
        }
    }
}
