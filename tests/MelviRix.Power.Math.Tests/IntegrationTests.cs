/*
 * Drives a Bench end to end through successive analysis intervals to check energy integration, its
 * START, STOP, repeat, auto-end and overload states, Σ groups, missing channels and averaging.
 * Start stores generated channels with Wave.Store and returns a started Bench of one or three
 * elements. Run then feeds Analyze one interval at a time, each Count samples long, passing the
 * interval number as the third argument, and returns the results in order. Integration status is
 * set on bench.Analyzer and settings on bench.Monitor, so tests change them between Run calls to
 * choose which intervals are counted. list[k] from Run(bench, from, to) is interval from + k.
 */
using System.Collections.Generic;
using System.Linq;
using MelviRix.Power.Base;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class IntegrationTests
    {
        /// <summary>
        /// Samples per analysis interval, a tenth of Wave.Rate. Count * intervals is the stored
        /// length in Start, and t * Count is the first sample of interval t in Run.
        /// </summary>
        private const int Count = Wave.Rate / 10;

        /// <summary>
        /// One element, 230 V / 5 A lagging 30° plus idc, in intervals of 0.1 s counted as AnalyzeInterval 1000 ms.
        /// </summary>
        private static Bench Start(int intervals, double idc = 0, double scale = 1, int wiring = 0)
        {
            // wiring 0 builds one element with a voltage and a current channel. Any other value
            // builds three elements with that wiring from ThreePhase channels with 30° of lag, and
            // idc and scale are then not used.
            if (wiring == 0)
            {
                // Voltage is scale × 230 at 0° and current is scale × 5 at −30° plus idc, both at
                // 50 Hz and long enough for every requested interval.
                Wave.Store(Wave.Rate, Wave.Sine(Count * intervals, Wave.Rate, 230 * scale, 50, 0), Wave.Sine(Count * intervals, Wave.Rate, 5 * scale, 50, -30, idc));
                return new Bench(1).Start();
            }
            Wave.Store(Wave.Rate, Wave.ThreePhase(Count * intervals, 30));
            return new Bench(3, wiring).Start();
        }

        private static List<AnalyzeData> Run(Bench bench, int from, int to)
        {
            List<AnalyzeData> list = new List<AnalyzeData>();
            for (int t = from; t < to; t++)
            {
                // The sample offset is cast to long before the multiply, so large interval numbers
                // cannot overflow int.
                list.Add(bench.Analyze((long)t * Count, Count, t));
            }
            return list;
        }

        [Fact]
        public void EnergyAccumulatesAfterStart()
        {
            Bench bench = Start(12);
            List<IntegrateStatus> events = new List<IntegrateStatus>();
            bench.Analyzer.IntegralStatusEvent = s => events.Add(s);
            // Interval 0 is analysed before START, so it adds nothing. START then covers intervals
            // 1 to 10, and element [9] below is the tenth of them.
            Run(bench, 0, 1);
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.START);
            PowerItem p = Run(bench, 1, 11)[9].Powers[0].p;

            // Ten intervals, each counted as one second: WP = 10 × 995.9 W / 3600 = 2.766 Wh, WS =
            // 10 × 1150 / 3600 = 3.194 and WQ = 10 × 575 / 3600 = 1.597.
            Assert.Equal(10.0, p.ITime, 6);
            Assert.Equal(2.766, p.WP, 0.001);
            Assert.Equal(3.194, p.WS, 0.001);
            Assert.Equal(1.597, p.WQ, 0.001);
            // P is positive throughout, so net WP equals WPPlus minus the magnitude of WPMinus and
            // matches WPsold. q stays 0 because the current has no dc part.
            Assert.Equal(p.WP, p.WPPlus - System.Math.Abs(p.WPMinus), 9);
            Assert.Equal(p.WP, p.WPsold, 9);
            Assert.Equal(0.0, p.q, 6);
            // Exactly one CONTINUE is expected per integrated interval, and the START call adds
            // none of its own.
            Assert.Equal(10, events.Count);
            Assert.All(events, s => Assert.Equal(IntegrateStatus.CONTINUE, s));

            // After STOP, the next interval reports zeroed energy and time.
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.STOP);
            p = Run(bench, 11, 12)[0].Powers[0].p;
            Assert.Equal(0.0, p.WP);
            Assert.Equal(0.0, p.ITime);
        }

        [Fact]
        public void DcCurrentGivesCharge()
        {
            Bench bench = Start(11, 1);
            Run(bench, 0, 1);
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.START);

            // 1 A dc for 10 counted seconds gives 10 / 3600 Ah of charge.
            Assert.Equal(10.0 / 3600, Run(bench, 1, 11)[9].Powers[0].p.q, 6);
        }

        [Fact]
        public void RepeatRestartsTheSums()
        {
            Bench bench = Start(7);
            bench.Monitor.IsRepeat = true;
            // With repeat on, the sums restart every 5 counted seconds. Intervals 0 to 4 reach
            // ITime 5, interval 5 starts over at 1, and interval 6 reaches 2.
            bench.Monitor.InteSecond = "5";
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.START);
            List<AnalyzeData> list = Run(bench, 0, 7);

            Assert.Equal(5.0, list[4].Powers[0].p.ITime, 6);
            Assert.Equal(5 * 995.9 / 3600, list[4].Powers[0].p.WP, 3);
            Assert.Equal(1.0, list[5].Powers[0].p.ITime, 6);
            Assert.Equal(995.9 / 3600, list[5].Powers[0].p.WP, 3);
            Assert.Equal(2 * 995.9 / 3600, list[6].Powers[0].p.WP, 3);
        }

        [Fact]
        public void AutoIntegrationEndsInDoneAtTheEndTime()
        {
            Bench bench = Start(6);
            bench.Monitor.IsAutoIntegrate = true;
            // The end time is three seconds past the bench clock. The fourth interval (index 3)
            // raises DONE but still adds its energy, 4 × 995.9 / 3600, and interval 4 reports 0.
            bench.Monitor.InteEndTime = bench.Time.AddSeconds(3);
            List<IntegrateStatus> events = new List<IntegrateStatus>();
            bench.Analyzer.IntegralStatusEvent = s => events.Add(s);
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.START);
            List<AnalyzeData> list = Run(bench, 0, 6);

            Assert.Equal(new[] { IntegrateStatus.CONTINUE, IntegrateStatus.CONTINUE, IntegrateStatus.CONTINUE, IntegrateStatus.DONE }, events);
            Assert.Equal(4 * 995.9 / 3600, list[3].Powers[0].p.WP, 3);
            Assert.Equal(0.0, list[4].Powers[0].p.WP);
        }

        [Fact]
        public void OverflowRaisesOverloadAndTheSumsHoldOnceItIsSet()
        {
            // 2.3e7 V / 5e5 A: 2.8e9 Wh a second, past GetMaxValue(8)
            Bench bench = Start(3, 0, 1e5);
            List<IntegrateStatus> events = new List<IntegrateStatus>();
            bench.Analyzer.IntegralStatusEvent = s => events.Add(s);
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.START);
            List<AnalyzeData> list = Run(bench, 0, 1);

            // The first interval alone overflows, so the only event is OVERLOAD and no CONTINUE
            // comes before it.
            Assert.Equal(new[] { IntegrateStatus.OVERLOAD }, events);

            // While the status is OVERLOAD the sums hold. WP of interval 2 equals that of interval
            // 0, and ITime stays at the 1 s counted before the overflow.
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.OVERLOAD);
            list.AddRange(Run(bench, 1, 3));
            Assert.Equal(list[0].Powers[0].p.WP, list[2].Powers[0].p.WP);
            Assert.Equal(1.0, list[2].Powers[0].p.ITime, 6);
        }

        [Fact]
        public void SigmaGroupIntegratesItsElements()
        {
            // Wiring 4 over three elements. After five intervals ΣWP is 5 × 3 × 995.9 / 3600 and
            // ΣWS is 5 × 3 × 1150 / 3600, and ΣWP is the exact sum of the elements' WP.
            Bench bench = Start(6, 0, 1, 4);
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.START);
            AnalyzeData data = Run(bench, 0, 5)[4];

            Assert.Equal(5.0, data.SigmaPowers[0].p.ITime, 6);
            Assert.Equal(5 * 2987.7 / 3600, data.SigmaPowers[0].p.WP, 0.002);
            Assert.Equal(5 * 3450.0 / 3600, data.SigmaPowers[0].p.WS, 0.002);
            Assert.Equal(data.Powers[0].p.WP + data.Powers[1].p.WP + data.Powers[2].p.WP, data.SigmaPowers[0].p.WP, 9);
            Assert.Equal(data.SigmaPowers[0].p.WP, data.SigmaPowers[0].p.WPsold, 9);

            // OVERLOAD also freezes the Σ group's WPsold.
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.OVERLOAD);
            Assert.Equal(data.SigmaPowers[0].p.WPsold, Run(bench, 5, 6)[0].SigmaPowers[0].p.WPsold);
        }

        [Fact]
        public void ElementWithoutChannelsIsNaNAndTheOthersAreMeasured()
        {
            // Only two channels are stored, so element 2 of Bench(2) has none and gives NaN, while
            // element 1 is measured normally.
            Wave.Store(Wave.Rate, Wave.Sine(Count * 2, Wave.Rate, 230, 50, Wave.HalfSample), Wave.Sine(Count * 2, Wave.Rate, 5, 50, Wave.HalfSample - 30));
            Bench bench = new Bench(2).Start();
            bench.Analyzer.SetIntegrateStatus(IntegrateStatus.START);
            AnalyzeData data = Run(bench, 0, 2)[1];

            Assert.True(double.IsNaN(data.Powers[1].p.ActivePow));
            Assert.Equal(995.9, data.Powers[0].p.ActivePow, 1);
            Assert.Equal(2 * 995.9 / 3600, data.Powers[0].p.WP, 3);

            // a Σ group whose third element has no channels, then an interval past the stored samples
            Wave.Store(Wave.Rate, Wave.ThreePhase(Count, 30).Take(4).ToArray());
            Bench group = new Bench(3, 4).Start();
            // Element 2 still has both of its channels and measures 995.9 W. Element 3, and the Σ
            // group that includes it, come out NaN.
            data = group.Analyze(0, Count, 0);
            Assert.Equal(995.9, data.Powers[1].p.ActivePow, 1);
            Assert.True(double.IsNaN(data.Powers[2].p.ActivePow));
            Assert.True(double.IsNaN(data.SigmaPowers[0].p.ActivePow));
            // Interval 1 starts at sample Count, past the Count samples stored, so even element 1
            // is NaN.
            Assert.True(double.IsNaN(group.Analyze(Count, Count, 1).Powers[0].p.ActivePow));
        }

        private static List<AnalyzeData> Averaged(int avgType, params double[] scales)
        {
            double[][] channels = new double[6][];
            for (int e = 0; e < 3; e++)
            {
                channels[2 * e] = Wave.Steps(Count, 230, -120 * e, scales);
                channels[2 * e + 1] = Wave.Steps(Count, 5, -120 * e - 30, scales);
            }
            Wave.Store(Wave.Rate, channels);
            Bench bench = new Bench(3, 4);
            bench.Monitor.AvgType = avgType;
            bench.Monitor.AvgConstant = 2;
            bench.Start();
            return Run(bench, 0, scales.Length);
        }

        [Fact]
        public void ExponentialAndLinearAveraging()
        {
            // Exponential averaging with constant 2 gives 230 first, then 230 + (240 − 230) / 2 =
            // 235.
            List<AnalyzeData> expon = Averaged(1, 1, 240.0 / 230);
            Assert.Equal(230.0, expon[0].Powers[0].p.Urms, 1);
            Assert.Equal(235.0, expon[1].Powers[0].p.Urms, 1);

            // Linear averaging over the last two intervals gives 230, then (230 + 240) / 2 = 235,
            // then (240 + 250) / 2 = 245. Irms, harmonic U[0] and the Σ line voltage √3 × U follow
            // the same average, while the frequency stays at 50 Hz.
            List<AnalyzeData> line = Averaged(2, 1, 240.0 / 230, 250.0 / 230);
            double[] urms = { 230, 235, 245 };
            for (int t = 0; t < 3; t++)
            {
                double scale = urms[t] / 230;
                Assert.Equal(urms[t], line[t].Powers[0].p.Urms, 1);
                Assert.Equal(5 * scale, line[t].Powers[0].p.Irms, 3);
                Assert.Equal(urms[t], line[t].Harmonics[0].U[0], 1);
                Assert.Equal(System.Math.Sqrt(3) * urms[t], line[t].SigmaPowers[0].delta.DeltaUabrms, 0.05);
                Assert.Equal(50.0, line[t].Powers[0].p.UFreq, 3);
            }
            // P = U*I*cos30 of each interval, averaged over the last two
            Assert.Equal((230 * 5 * 240.0 / 230 * 240 / 230 + 230 * 5 * 250.0 / 230 * 250 / 230) * 0.8660254 / 2, line[2].Powers[0].p.ActivePow, 0.5);
        }
    }
}
