/*
 * Calls MathTest and PowerAnalyzer routines directly on generated sample arrays at 10000 samples
 * per second, with no Bench. Each test builds sines through the local helper and compares the
 * results with hand-computed values. The values checked are zero-crossing detection, frequency,
 * power, three-phase sums, sequence components, harmonics, filtering, CSV output and phase
 * wrapping. The MathTest is an instance field, and xUnit creates a new class instance per test, so
 * no state carries between tests.
 */
using System.IO;
using System.Linq;
using MelviRix.LibPQAnalyzerProxy;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class MathTestTests
    {
        private const int Rate = 10000;

        private readonly MathTest math = new MathTest();

        /// <summary>
        /// The default count of Rate / 5 is 2000 samples, which is ten cycles of 50 Hz.
        /// </summary>
        private static double[] Sine(double rms, double freq, double phaseDeg, int count = Rate / 5)
        {
            return Wave.Sine(count, Rate, rms, freq, phaseDeg);
        }

        [Fact]
        public void CyclePointsFrequencyAndPower()
        {
            double[] u = Sine(230, 50, 0.9);
            double freq;
            // A 50 Hz cycle is 200 samples, so zero crossings come every 100 samples, and the ten
            // cycles give 19 of them.
            long[] points = math.CalcCyclePoints(600, u, Rate, false, out freq).ToArray();

            Assert.Equal(50.0, freq, 6);
            Assert.Equal(19, points.Length);
            Assert.All(points.Zip(points.Skip(1), (a, b) => b - a), d => Assert.Equal(100, d));

            int half, full;
            double f = 0;
            math.CalcCyclePointsCnt(600, u, Rate, false, out half, out full, ref f);
            Assert.Equal(100, half);
            Assert.Equal(200, full);

            // A current at 60.9° against a voltage at 0.9° is 60° apart: 230 × 5 × cos 60° = 575
            // W.
            Assert.Equal(230 * 5 * 0.5, math.CalcActivePower(u, Sine(5, 50, 60.9)), 6);
        }

        [Fact]
        public void CyclePointsFallBackToTheGivenFrequency()
        {
            int half, full;
            double f = 40;
            // A constant signal never crosses zero, so f keeps the given 40 Hz and the counts
            // follow from it: 10000 / 40 = 250, and half of that is 125.
            math.CalcCyclePointsCnt(600, Enumerable.Repeat(1.0, 1000).ToArray(), Rate, false, out half, out full, ref f);

            Assert.Equal(40, f);
            Assert.Equal(250, full);
            Assert.Equal(125, half);
            double freq;
            // All-zero input yields no cycle points.
            Assert.Empty(math.CalcCyclePoints(600, new double[1000], Rate, false, out freq));
        }

        [Fact]
        public void ThreePhaseSumsAndPositiveSequence()
        {
            double[][] u = Enumerable.Range(0, 3).Select(e => Sine(230, 50, 0.9 - 120 * e)).ToArray();
            double[][] i = Enumerable.Range(0, 3).Select(e => Sine(5, 50, 0.9 - 120 * e - 30)).ToArray();
            double freq = double.NaN;

            // In this balanced set each current lags its voltage by 30°, so ΣP = 3 × 995.9 W. freq
            // goes in as NaN and comes back as the measured 50 Hz.
            Assert.Equal(3 * 995.9, math.CalcFullSigmaP(u[0], u[1], u[2], i[0], i[1], i[2], u[0], Rate, false, 0, null, ref freq), 0);
            Assert.Equal(50.0, freq, 6);
            Assert.Equal(230.0, math.CalcFullPosU(u[0], u[1], u[2], i[0], i[1], i[2], u[0], Rate, false, 0, null, ref freq), 0.05);
            // Phases 0, −120 and 120 form a positive sequence and give the full 230. Swapping to
            // 0, 120 and −120 gives 0.
            Assert.Equal(230.0, math.CalcPos(230, 230, 230, 0, -120, 120), 6);
            Assert.Equal(0.0, math.CalcPos(230, 230, 230, 0, 120, -120), 6);

            double[] rms, phase;
            // rms[k] is harmonic order k + 1, so rms[2] is the 23 V third-order part and the
            // second order is 0. Phases come out 90° below the sine phase: 0.9 − 90 for the
            // fundamental and 3 × 0.9 − 90 for the third.
            math.CalcHarm(Wave.Sine(2000, Rate, 230, 50, 0.9, 0, (3, 23)), Rate, 5, 50, out rms, out phase);
            Assert.Equal(230.0, rms[0], 6);
            Assert.Equal(0.0, rms[1], 6);
            Assert.Equal(23.0, rms[2], 6);
            Assert.Equal(0.9 - 90, phase[0], 6);
            Assert.Equal(2.7 - 90, phase[2], 6);
        }

        [Theory]
        [InlineData(BandType.LowPass, 1000, 0)]
        [InlineData(BandType.HighPass, 1000, 0)]
        [InlineData(BandType.BandPass, 20, 1000)]
        public void FilterKeepsItsBand(BandType bandType, int cutoff1, int cutoff2)
        {
            // One second each of a 50 Hz and a 4000 Hz tone. Low-pass at 1000 and band-pass
            // 20–1000 keep 50 Hz and drop 4000 Hz, and high-pass at 1000 does the reverse.
            double[] low = Sine(1, 50, 0, Rate);
            double[] high = Sine(1, 4000, 0, Rate);
            double[] outLow, outHigh;
            math.Filter_Exec(Rate, bandType, cutoff1, cutoff2, math.Filter_Init(), low, out outLow);
            math.Filter_Exec(Rate, bandType, cutoff1, cutoff2, math.Filter_Init(), high, out outHigh);

            // RMS is taken only after the first Rate / 2 samples, that is, over the last half
            // second.
            double Rms(double[] x) => System.Math.Sqrt(x.Skip(Rate / 2).Average(v => v * v));
            Assert.Equal(bandType == BandType.HighPass ? 0.0 : 1.0, Rms(outLow), 2);
            Assert.Equal(bandType == BandType.HighPass ? 1.0 : 0.0, Rms(outHigh), 2);
        }

        [Fact]
        public void SaveCsvWritesHeaderAndRows()
        {
            string path = Path.Combine(Path.GetTempPath(), "MelviRix.Power.Math.Tests", "cycles.csv");
            // The file is expected to hold a header line, then one row per point with the four
            // arrays' values joined by commas in argument order. 49.5 is written as is.
            MathTest.SaveCSV(new double[] { 1, 2 }, new double[] { 100, 101 }, new double[] { 200, 201 }, new double[] { 50, 49.5 }, path);
            string[] lines = File.ReadAllLines(path);

            Assert.Equal(new[] { "数据点,半周波点数,整周波点数,频率", "1,100,200,50", "2,101,201,49.5" }, lines);
        }

        [Theory]
        [InlineData(170, -170, -20)]
        [InlineData(-170, 170, 20)]
        [InlineData(10, 40, -30)]
        public void CalcPhaseWrapsToPlusMinus180(double phi1, double phi2, double expected)
        {
            // Differences outside ±180 are wrapped: 170 − (−170) = 340 becomes −20, −340 becomes
            // 20, and −30 stays as it is.
            Assert.Equal(expected, PowerAnalyzer.CalcPhase(phi1, phi2), 9);
        }
    }
}
