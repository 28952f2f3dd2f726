using System.Collections.Generic;
using MelviRix.Power.Base;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class HarmonicTests
    {
        private static AnalyzeData Harmonics(int thdFunction)
        {
            Wave.Store(Wave.Rate, Wave.Sine(Wave.Rate / 4, Wave.Rate, 230, 50, Wave.HalfSample, 0, (5, 11.5)),
                Wave.Sine(Wave.Rate / 4, Wave.Rate, 5, 50, Wave.HalfSample - 30, 0, (3, 0.5)));
            Bench bench = new Bench(1);
            bench.Functions.ListHarmonicGroup[0].ThdFunction = thdFunction;
            // 200 V is the THD reference when ThdFunction is 2.
            bench.Monitor.RatedU = 200;
            // the window holds the 10 cycles from the falling crossing before sample 1000
            return bench.Start().Analyze(500, 21000, 0);
        }

        [Fact]
        public void HarmonicsOfOneElement()
        {
            AnalyzeData data = Harmonics(1);
            HarmonicData h = data.Harmonics[0];

            Assert.Equal(230.0, h.U[0], 1);
            Assert.Equal(11.50, h.U[4], 2);
            Assert.Equal(0.0, h.U[2], 2);
            Assert.Equal(0.500, h.I[2], 3);
            // P1 = 230 * 5 * cos 30° = 995.9 W. Since U has no 3rd, P3 is 0.
            Assert.Equal(995.9, h.P[0], 1);
            Assert.Equal(0.0, h.P[2], 3);
            Assert.Equal(-30.0, h.Phi[0], 1);
            Assert.Equal(-30.0, h.PhiI[0] - h.PhiU[0], 1);
            Assert.Equal(-30.0, data.Powers[0].p.Phase, 1);
            // Relative to the fundamental, 11.5 / 230 = 5 % and 0.5 / 5 = 10 %.
            Assert.Equal(5.00, h.UThd, 2);
            Assert.Equal(10.00, h.IThd, 2);
            // Q1 = 230 * 5 * sin 30° = 575 var and S1 = 1150 VA.
            Assert.Equal(575.0, h.Qfnd, 1);
            Assert.Equal(1150.0, h.Sfnd, 1);
        }

        /// <summary>
        /// ThdFunction 0 divides by the total rms √(230² + 11.5²) = 230.287. ThdFunction 2 divides
        /// by RatedU 200.
        /// </summary>
        [Theory]
        [InlineData(0, 11.5 / 230.287)]
        [InlineData(2, 11.5 / 200)]
        public void ThdFollowsThdFunction(int thdFunction, double expected)
        {
            Assert.Equal(expected * 100, Harmonics(thdFunction).Harmonics[0].UThd, 2);
        }

        [Fact]
        public void SigmaHarmonicsGiveSequenceComponents()
        {
            Wave.Store(Wave.Rate, Wave.ThreePhase(Wave.Rate / 5, 30));
            // Wiring 4 adds a sigma element over the three elements.
            SigmaHarmonicData balanced = new Bench(3, 4).Start().Analyze(0, Wave.Rate / 5, 0).SigmaHarmonics[0];

            Assert.Equal(230.0, balanced.Ufnd, 1);
            // Each value is three times one phase: 3 * 995.9, 3 * 575 and 3 * 1150.
            Assert.Equal(2987.7, balanced.Pfnd, 0);
            Assert.Equal(1725.0, balanced.Qfnd, 0);
            Assert.Equal(3450.0, balanced.Sfnd, 0);
            Assert.Equal(-120.0, balanced.PhiU2U1fnd, 1);
            Assert.Equal(-30.0, balanced.PhiI1U1fnd, 1);
            Assert.Equal(230.0, balanced.Ups, 1);
            Assert.Equal(0.0, balanced.Uns, 2);
            Assert.Equal(0.0, balanced.Uunb, 4);
            Assert.Equal(5.000, balanced.Ips, 3);
            Assert.Equal(0.0, balanced.Iunb, 4);

            // phase B 10 % low: U1 = 222.33, U2 = U0 = 23 / 3
            Wave.Store(Wave.Rate, Wave.ThreePhase(Wave.Rate / 5, 30, 0.9));
            SigmaHarmonicData low = new Bench(3, 4).Start().Analyze(0, Wave.Rate / 5, 0).SigmaHarmonics[0];

            // U1 = (230 + 207 + 230) / 3 = 667 / 3. U2 = U0 = (230 - 207) / 3 = 23 / 3, and Uunb
            // is their ratio, 23 / 667.
            Assert.Equal(667.0 / 3, low.Ups, 2);
            Assert.Equal(23.0 / 3, low.Uns, 2);
            Assert.Equal(23.0 / 3, low.Uzs, 2);
            Assert.Equal(23.0 / 667, low.Uunb, 4);
        }
    }
}
