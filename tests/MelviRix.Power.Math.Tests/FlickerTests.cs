using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Power.Base;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class FlickerTests
    {
        /// <summary>
        /// At 10 kHz each Run step hands the analyzer rate samples, so analyzedTimes t is second t
        /// of the store.
        /// </summary>
        private const int Rate = 10000;

        /// <summary>
        /// The tests depend on these values: a Pst comes out after each minute of data, and Plt is
        /// taken over two Pst values (see PltIsTheCubeMeanOfThePstValues).
        /// </summary>
        private readonly FlickSetDataModel flickSet = new FlickSetDataModel() { ShortFlickTime = 1, LongFlickCount = 2, Tmax = 2, Dmin = 0.5 };

        private static Func<double, double> Rectangular(double changesPerMinute, double deltaU)
        {
            // floor(t * cpm / 60) counts the changes so far, and even counts give the high level,
            // so the envelope steps by deltaU peak to peak. At 110 changes a minute each level
            // lasts 60 / 110 ≈ 0.545 s, so t = 0.6 s gives floor(1.1) = 1, the low level.
            return t => 1 + (System.Math.Floor(t * changesPerMinute / 60) % 2 == 0 ? deltaU / 2 : -deltaU / 2);
        }

        /// <summary>
        /// Elements of 230 V * uEnvelope(t) and 5 A * iEnvelope(t) lagging iLag degrees at 50 Hz, sampled at rate.
        /// </summary>
        private static void Store(int seconds, Func<double, double> uEnvelope, Func<double, double> iEnvelope = null, int elements = 1, int rate = Rate, double iLag = 0)
        {
            // Even channels carry U and odd channels carry I, matching Bench, where element e
            // reads channels 2e and 2e + 1.
            double[][] channels = new double[2 * elements][];
            for (int ch = 0; ch < channels.Length; ch++)
            {
                // Here 0.9° is half a sample at 50 Hz and 10 kHz (0.5 * 360 * 50 / 10000), so zero
                // crossings fall between samples. The current lags that by iLag degrees.
                channels[ch] = Wave.Sine(seconds * rate, rate, ch % 2 == 0 ? 230 : 5, 50, ch % 2 == 0 ? 0.9 : 0.9 - iLag);
                // ?? binds tighter than ?:, so a null iEnvelope leaves the current steady.
                // uEnvelope must not be null.
                Func<double, double> envelope = ch % 2 == 0 ? uEnvelope : iEnvelope ?? (t => 1);
                for (int n = 0; n < channels[ch].Length; n++)
                {
                    // Each sample is scaled by the envelope at its own time n / rate.
                    channels[ch][n] *= envelope((double)n / rate);
                }
            }
            // The store starts at sample 0, which is why Run can use startNo = t * rate.
            Wave.Store(rate, channels);
        }

        private FlickAnalyzer Setup(int elements = 1)
        {
            Bench bench = new Bench(elements);
            FlickAnalyzer analyzer = new FlickAnalyzer();
            // The analyzer reads flickSet here, so VirtualPst and Switch must change its grid list
            // before calling Setup.
            analyzer.Setup(bench.Param, bench.System, bench.Elements, bench.Monitor, flickSet);
            analyzer.SetFreqAndVols(Enumerable.Repeat(230.0, elements).ToArray(), Enumerable.Repeat(50.0, elements).ToArray());
            return analyzer;
        }

        /// <summary>
        /// AnalyzeData for each second from..to-1; before each, at(t) may drive the analyzer.
        /// </summary>
        private static List<FlickAnalyzeData> Run(FlickAnalyzer analyzer, int from, int to, Action<int> at = null, int rate = Rate)
        {
            // The list holds one result per second from from onwards. Every caller starts at 0, so
            // list[t] is second t.
            List<FlickAnalyzeData> list = new List<FlickAnalyzeData>();
            for (int t = from; t < to; t++)
            {
                // Commands are issued before the call, so they act on that second's data.
                at?.Invoke(t);
                FlickAnalyzeData data;
                bool pinstUpdated, flickUpdated;
                // The updated flags are not checked; only the returned data is.
                analyzer.AnalyzeData(FilterDataModel.Instance, (long)t * rate, rate, t, out data, out pinstUpdated, out flickUpdated);
                list.Add(data);
            }
            return list;
        }

        private List<FlickAnalyzeData> Flicker(int seconds, Func<double, double> envelope)
        {
            Store(seconds, envelope);
            FlickAnalyzer analyzer = Setup();
            // Element numbers here start at 1. Virtual index -1 means the measured voltage is
            // used, not a fictitious grid.
            analyzer.StartCalcFlick(new List<int>() { 1 }, 50, 230, -1);
            return Run(analyzer, 0, seconds);
        }

        [Fact]
        public void PstOfTheReferenceRectangularChanges()
        {
            // 110 changes a minute of dU/U = 0.725 %: Pst 1 after the warm-up and one minute
            List<FlickAnalyzeData> list = Flicker(CommonParams.FlickerInitTime + 62, Rectangular(110, 0.00725));
            // FInstU holds the Pst and is NaN until the first minute after the warm-up. A double
            // as the third argument to Assert.Equal is a tolerance, while an int there gives
            // decimal places to round to.
            FlickData first = list.First(d => !double.IsNaN(d.Flicks[0].FInstU)).Flicks[0];

            Assert.Equal(1.00, first.FInstU, 0.05);
            // Once warmed up, every second yields 100 Pinst values.
            Assert.All(list.Skip(CommonParams.FlickerInitTime + 1), d => Assert.Equal(100, d.Flicks[0].PinstList.Count));
            Assert.Equal(first.PinstMax, list.Last().Flicks[0].PinstMax);

            FlickAnalyzeData last = list.Last();
            // A single element gives a single Pinst tag.
            Assert.Single(FlickAnalyzeData.MakePinstTags(new List<int>() { 1 }));
            byte[] buffer = new byte[8];
            int index = 0;
            // MakePinstData writes Pinst 99 of element 1 as an 8-byte double at index.
            last.MakePinstData(1, 99, buffer, ref index);
            Assert.Equal(last.Flicks[0].PinstList[99], BitConverter.ToDouble(buffer, 0));
        }

        [Fact]
        public void ReferenceSineModulationGivesPinstMaxOfOne()
        {
            // The modulation is 8.8 Hz at 0.25 % peak to peak. The maximum is taken only from 10 s
            // after the warm-up, so the filters have settled.
            List<FlickAnalyzeData> list = Flicker(CommonParams.FlickerInitTime + 20, t => 1 + 0.0025 / 2 * System.Math.Sin(2 * System.Math.PI * 8.8 * t));

            Assert.Equal(1.0, list.Skip(CommonParams.FlickerInitTime + 10).Max(d => d.Flicks[0].PinstList.Max()), 0.05);
        }

        [Fact]
        public void PltIsTheCubeMeanOfThePstValues()
        {
            // a steady minute, then a minute of the reference changes
            int start = CommonParams.FlickerInitTime + 1;
            // The first minute from start is steady and the second carries the reference changes,
            // so this run yields exactly two Pst values.
            List<FlickAnalyzeData> list = Flicker(start + 121, t => t < start + 60 ? 1 : Rectangular(110, 0.00725)(t));
            // FInstU keeps its value until the next Pst, so Distinct gives the Pst sequence in
            // order. It excludes the NaN seconds before the first Pst.
            double[] pst = list.Select(d => d.Flicks[0].FInstU).Where(v => !double.IsNaN(v)).Distinct().ToArray();

            Assert.Equal(2, pst.Length);
            Assert.True(pst[0] < 0.05);
            Assert.Equal(1.00, pst[1], 0.05);
            // Plt is the cube root of the mean of the cubes of the two values. For example, Pst 0
            // and 1 give (0 + 1) / 2 = 0.5 and a Plt of about 0.794.
            Assert.Equal(System.Math.Pow((System.Math.Pow(pst[0], 3) + System.Math.Pow(pst[1], 3)) / 2, 1.0 / 3), list.Last().Flicks[0].FLongU, 9);
        }

        [Fact]
        public void VoltageStepGivesTheDParameters()
        {
            // 3 % step: dmax and dc 3 %; above Tmax 2 % until the new level is steady (1 s)
            FlickData flick = Flicker(CommonParams.FlickerInitTime + 62, t => t < 50 ? 1 : 1.03).Last().Flicks[0];

            // With the int argument 4, both sides are rounded to four places.
            Assert.Equal(0.03, flick.FDmax, 4);
            Assert.Equal(0.03, flick.FDc, 4);
            // The expected 1000 matches the 1 s the comment above gives.
            Assert.Equal(1000, flick.FTdt33, 0);
        }

        [Fact]
        public void PauseHoldsAndStopEnds()
        {
            // Two elements of steady voltage are stored, enough time for the warm-up plus 5 s.
            Store(CommonParams.FlickerInitTime + 5, t => 1, null, 2);
            FlickAnalyzer analyzer = Setup(2);
            List<int> elements = new List<int>() { 1, 2 };
            analyzer.StartCalcFlick(elements, 50, 230, -1);
            List<FlickAnalyzeData> list = Run(analyzer, 0, CommonParams.FlickerInitTime + 5, t =>
            {
                if (t == CommonParams.FlickerInitTime + 2)
                {
                    analyzer.TestPause(true, elements, 50, 230, -1);
                }
                else if (t == CommonParams.FlickerInitTime + 4)
                {
                    analyzer.StopCalcFlick(elements, -1);
                }
            });

            // Flicks[1] is element 2. It has a full second of Pinst just before the pause.
            Assert.Equal(100, list[CommonParams.FlickerInitTime + 1].Flicks[1].PinstList.Count);
            Assert.Empty(list[CommonParams.FlickerInitTime + 2].Flicks[1].PinstList);
            // After StopCalcFlick the element yields no Pinst.
            Assert.Empty(list[CommonParams.FlickerInitTime + 4].Flicks[1].PinstList);

            // one element: paused, then resumed without a new warm-up
            analyzer = Setup();
            // This new analyzer reads only channels 0 and 1 of the two-element store from above.
            elements = new List<int>() { 1 };
            analyzer.StartCalcFlick(elements, 50, 230, -1);
            list = Run(analyzer, 0, CommonParams.FlickerInitTime + 5, t =>
            {
                if (t == CommonParams.FlickerInitTime + 2 || t == CommonParams.FlickerInitTime + 4)
                {
                    // The condition gives true at the first call, which pauses, and false at the
                    // second, which resumes.
                    analyzer.TestPause(t == CommonParams.FlickerInitTime + 2, elements, 50, 230, -1);
                }
            });
            Assert.Empty(list[CommonParams.FlickerInitTime + 3].Flicks[0].PinstList);
            // Pinst returns in the same second as the resume. A new warm-up would have left it
            // empty for FlickerInitTime seconds.
            Assert.Equal(100, list[CommonParams.FlickerInitTime + 4].Flicks[0].PinstList.Count);
        }

        [Fact]
        public void TwoSecondIntervalsKeepEveryPinstAndAnIntervalPastTheStoreReadsNothing()
        {
            int seconds = CommonParams.FlickerInitTime + 62;
            Store(seconds, Rectangular(110, 0.00725));
            FlickAnalyzer analyzer = Setup();
            List<int> elements = new List<int>() { 1 };
            analyzer.StartCalcFlick(elements, 50, 230, -1);
            // The switching test runs alongside the flicker calculation, and its search starts at
            // FlickerInitTime + 2.
            analyzer.StartSwitchTest(elements, 50, 230, -1, 5);
            FlickAnalyzeData data = null;
            bool pinstUpdated, flickUpdated;
            for (int t = 0; t <= seconds; t += 2)
            {
                if (t == CommonParams.FlickerInitTime + 2)
                {
                    analyzer.StartCalcSwitch(elements, -1);
                }
                // Each call reads 2 * Rate samples, so one interval covers two seconds.
                analyzer.AnalyzeData(FilterDataModel.Instance, (long)t * Rate, 2 * Rate, t, out data, out pinstUpdated, out flickUpdated);
                // A warmed-up 2 s interval keeps all 200 Pinst values. An interval starting at
                // seconds lies past the stored samples and yields none.
                Assert.Equal(t >= CommonParams.FlickerInitTime && t < seconds ? 200 : 0, data.Flicks[0].PinstList.Count);
            }

            // The Pst is still 1 with the switching test running.
            Assert.Equal(1.00, data.Flicks[0].FInstU, 0.05);
        }

        [Fact]
        public void DataBelow10kHzComputesNothing()
        {
            // The store is at 5 kHz, and Run is given the same rate, so the intervals still cover
            // one second each.
            Store(CommonParams.FlickerInitTime + 62, Rectangular(110, 0.00725), null, 1, 5000);
            FlickAnalyzer analyzer = Setup();
            analyzer.StartCalcFlick(new List<int>() { 1 }, 50, 230, -1);
            List<FlickAnalyzeData> list = Run(analyzer, 0, CommonParams.FlickerInitTime + 62, null, 5000);

            Assert.All(list, d => Assert.Empty(d.Flicks[0].PinstList));
            Assert.True(double.IsNaN(list.Last().Flicks[0].FInstU));
            // Without results the Pst and Dmax stay NaN.
            Assert.True(double.IsNaN(list.Last().Flicks[0].FDmax));
        }

        private double VirtualPst(double rfic, double xfic = 0, double changesPerMinute = 110, double deltaI = 1.0, double iLag = 0, int rate = Rate)
        {
            // This replaces the grid list, so virtual index 0 is this one grid. It must be done
            // before Setup reads flickSet.
            flickSet.VirtualFlickTestList = new List<VirtualFlickTestModel>() { new VirtualFlickTestModel() { RatedU = 400, Rfic = rfic, Xfic = xfic, SkSnRate = 50 } };
            int seconds = CommonParams.FlickerInitTime + 62;
            // The voltage is steady and only the current steps. The Pst therefore comes from the
            // fictitious grid's voltage built from that current.
            Store(seconds, t => 1, Rectangular(changesPerMinute, deltaI), 1, rate, iLag);
            FlickAnalyzer analyzer = Setup();
            analyzer.StartCalcFlick(new List<int>() { 1 }, 50, 230, 0);
            // The last second holds the Pst of the one minute after the warm-up.
            return Run(analyzer, 0, seconds, null, rate).Last().Flicks[0].FInstU;
        }

        [Fact]
        public void FictitiousGridFlickerGrowsWithRfic()
        {
            // the current steps between 2.5 A and 7.5 A; the grid voltage is sqrt(2/3) * 400 V plus Rfic * i
            Assert.True(VirtualPst(0) < 0.05);
            // With no grid resistance the current step moves no voltage, so VirtualPst(0) stays
            // below 0.05.
            double pst = VirtualPst(0.1);
            Assert.True(pst > 0.1);
            // Pst grows linearly with the relative voltage change, so doubling Rfic from 0.1 to
            // 0.2 ohm doubles it.
            Assert.Equal(2.0, VirtualPst(0.2) / pst, 0.1);
        }

        [Fact]
        public void FictitiousReactanceActsOnTheCurrentStepAtAnyRate()
        {
            // a current lagging 90° steps by 5 A * 0.67 at 110 changes a minute: Xfic 0.5 ohm moves the
            // grid's 230.9 V by 0.725 %, the table point of Pst 1
            double deltaI = 0.00725 * 400 / System.Math.Sqrt(3) / (0.5 * 5);
            // Here deltaI = 0.00725 * 230.94 / 2.5 ≈ 0.67, so the current swings by 3.35 A. On 0.5
            // ohm that is a 1.674 V change, 0.725 % of 400 / √3.
            double pst = VirtualPst(0, 0.5, 110, deltaI, 90);

            Assert.Equal(1.00, pst, 0.05);
            // At 20 kHz the Pst agrees within 0.01.
            Assert.Equal(pst, VirtualPst(0, 0.5, 110, deltaI, 90, 2 * Rate), 0.01);
        }

        /// <summary>
        /// Switching test of element k + 1 with virtualIndexes[k] (fictitious grid 0: Rfic 0.2 ohm, or -1: measured).
        /// </summary>
        private List<FlickAnalyzeData> Switch(int[] virtualIndexes, Func<double, double> uEnvelope, Func<double, double> iEnvelope, out int calced, int rate = Rate)
        {
            // Add keeps any earlier entries, so index 0 is a 0.2 ohm grid on every call, also when
            // called twice in one test.
            flickSet.VirtualFlickTestList.Add(new VirtualFlickTestModel() { RatedU = 400, Rfic = 0.2, Xfic = 0, SkSnRate = 50 });
            // The search starts 2 s after the warm-up. The store lasts 12 s beyond that, covering
            // the search start, the stop at +10 and the end of the test at +11.
            int searchStart = CommonParams.FlickerInitTime + 2;
            Store(searchStart + 12, uEnvelope, iEnvelope, virtualIndexes.Length, rate);
            FlickAnalyzer analyzer = Setup(virtualIndexes.Length);
            int count = 0;
            // This counts the OnSwitchCalced events over the whole run.
            analyzer.OnSwitchCalced = () => count++;
            List<int> elements = Enumerable.Range(1, virtualIndexes.Length).ToList();
            for (int k = 0; k < virtualIndexes.Length; k++)
            {
                // Each element gets its own test with its own virtual index. The start and stop
                // calls below pass virtualIndexes[0] for all elements.
                analyzer.StartSwitchTest(new List<int>() { k + 1 }, 50, 230, virtualIndexes[k], 5);
            }
            int virtualIndex = virtualIndexes[0];
            List<FlickAnalyzeData> list = Run(analyzer, 0, searchStart + 12, t =>
            {
                if (t == searchStart)
                {
                    analyzer.StartCalcSwitch(elements, virtualIndex);
                }
                else if (t == searchStart + 10)
                {
                    analyzer.StopCalcSwitch(elements, virtualIndex);
                }
                else if (t == searchStart + 11)
                {
                    analyzer.StopSwitchTest(elements, virtualIndex);
                }
            }, rate);
            calced = count;
            return list;
        }

        [Fact]
        public void SwitchingTestGivesDmaxOfTheStep()
        {
            int calced;
            // The step comes 3 s into the search.
            int step = CommonParams.FlickerInitTime + 5;
            List<FlickAnalyzeData> list = Switch(new[] { -1 }, t => t < step ? 1 : 1.03, null, out calced);
            // stop is the second of StopCalcSwitch, and only that second's result carries the
            // search values.
            int stop = CommonParams.FlickerInitTime + 12;

            Assert.True(double.IsNaN(list[stop - 1].Switch[0].FDmax));
            Assert.Equal(0.03, list[stop].Switch[0].FDmax, 4);
            // A measured element (index -1) gets no C.
            Assert.True(double.IsNaN(list[stop].Switch[0].C));
            Assert.True(double.IsNaN(list[stop + 1].Switch[0].FDmax));
            // Unlike the fictitious case, a measured element raises no OnSwitchCalced.
            Assert.Equal(0, calced);

            // a step of 0.7 %, steady again after 2 s, then one of 2 %: each from the steady level before it
            list = Switch(new[] { -1 }, t => t < step ? 1 : t < step + 3 ? 1.007 : 1.027, null, out calced);
            // The expected 0.02 is 1.027 - 1.007 measured against the 230 V passed in. Relative to
            // the 1.007 level it would be 0.0199, which fails at four places.
            Assert.Equal(0.02, list[stop].Switch[0].FDmax, 4);
        }

        [Fact]
        public void FictitiousGridSwitchingGivesKfKuAndC()
        {
            // the fictitious element first, a measured one second
            int calced;
            // Element 1 uses the fictitious grid and element 2 the measured voltage. The current
            // steps between 2.5 A and 7.5 A, and Switch[0] is element 1 in the second the search
            // stops.
            SwitchData data = Switch(new[] { 0, -1 }, t => 1, Rectangular(110, 1.0), out calced)[CommonParams.FlickerInitTime + 12].Switch[0];
            // C divided by the SkSnRate of 50.
            double pst = data.C / 50;

            Assert.True(pst > 0.1);
            // Here 5 is the last StartSwitchTest argument.
            Assert.Equal(data.C * System.Math.Pow(5, 0.31) / 130, data.FKf, 9);
            // the grid's rms moves by Rfic * (7.5 A - 2.5 A)
            Assert.Equal(System.Math.Sqrt(3) * 0.2 * 5 / 400 * 50, data.FKu, 0.005);
            // each interval from the 5th (tp) second of the search to the one that ends it
            Assert.Equal(7, calced);

            // A single fictitious element at 20 kHz gives the same Dmax within 0.001 and the same
            // C within 0.5.
            SwitchData fast = Switch(new[] { 0 }, t => 1, Rectangular(110, 1.0), out calced, 2 * Rate)[CommonParams.FlickerInitTime + 12].Switch[0];
            Assert.Equal(data.FDmax, fast.FDmax, 0.001);
            Assert.Equal(data.C, fast.C, 0.5);

            // a second search of the same test, with the current steady: Ku from its own extremes
            int start = CommonParams.FlickerInitTime + 2;
            // The current steps for the first 10 s of the search and is steady from then on. The
            // later searches run from start + 11 to start + 21.
            Store(start + 23, t => 1, t => t < start + 10 ? Rectangular(110, 1.0)(t) : 1);
            FlickAnalyzer analyzer = Setup();
            List<int> one = new List<int>() { 1 };
            // The grid list already holds entries from the Switch calls above, and index 0 is
            // still Rfic 0.2 ohm.
            analyzer.StartSwitchTest(one, 50, 230, 0, 5);
            List<FlickAnalyzeData> list = Run(analyzer, 0, start + 23, t =>
            {
                if (t == start || t == start + 11)
                {
                    analyzer.StartCalcSwitch(one, 0);
                }
                else if (t == start + 10 || t == start + 21)
                {
                    analyzer.StopCalcSwitch(one, 0);
                }
            });
            Assert.Equal(data.FKu, list[start + 10].Switch[0].FKu, 9);
            // The second search, with a steady current, gives Ku 0, so no extremes carry over from
            // the first search.
            Assert.Equal(0.0, list[start + 21].Switch[0].FKu, 6);
        }
    }
}
