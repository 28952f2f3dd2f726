/*
 * Checks the values that one Bench analysis produces for single elements and for Σ wiring groups,
 * and the tag and buffer layout the results are exported with. Most tests store one second of
 * generated samples with Wave.Store, build a Bench and Start it. They then analyse the whole store
 * as interval 0 and read Powers, SigmaPowers and ElementSourseArr from the returned AnalyzeData.
 * Element and system settings on the Bench are changed before Start is called. The last test pairs
 * MakeTags with MakeData to check that each tag's index maps to an 8-byte double slot and to one
 * status entry.
 */
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Power.Base;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class PowerTests
    {
        private static PowerItem Measure(double uDc, double iPhase, int sFunction = 0, double iDc = 0)
        {
            Wave.Store(Wave.Rate, Wave.Sine(Wave.Rate, Wave.Rate, 230, 50, 0, uDc), Wave.Sine(Wave.Rate, Wave.Rate, 5, 50, iPhase, iDc));
            Bench bench = new Bench(1);
            bench.Elements[0].SFunction = sFunction;
            return bench.Start().Analyze(0, Wave.Rate, 0).Powers[0].p;
        }

        [Fact]
        public void PowerOfOneElement()
        {
            PowerItem p = Measure(0, -30);

            // The peak is 230 × √2 = 325.3. With the current lagging 30°: P = 1150 × cos 30° =
            // 995.9 W, S = 230 × 5 = 1150 VA, Q = 1150 × sin 30° = 575 var, PF 0.866 and phase
            // −30°.
            Assert.Equal(230.0, p.Urms, 1);
            Assert.Equal(5.000, p.Irms, 3);
            Assert.Equal(230.0, p.Umn, 1);
            Assert.Equal(0.0, p.Udc, 3);
            Assert.Equal(325.3, p.Upk, 1);
            Assert.Equal(-325.3, p.UpkMinus, 1);
            Assert.Equal(995.9, p.ActivePow, 1);
            Assert.Equal(1150.0, p.ApparentPow, 1);
            Assert.Equal(575.0, p.ReactivePow, 1);
            Assert.Equal(0.8660, p.PF, 4);
            Assert.Equal(-30.0, p.Phase, 1);
            Assert.Equal(50.00, p.UFreq, 2);
            Assert.Equal(50.00, p.IFreq, 2);
            Assert.Equal(50.00, p.fPLL, 2);
        }

        [Fact]
        public void LeadingCurrentGivesNegativeQAndPositivePhi()
        {
            PowerItem p = Measure(0, 30);

            // A current leading by 30° flips the sign of both Q and the phase.
            Assert.Equal(-575.0, p.ReactivePow, 1);
            Assert.Equal(30.0, p.Phase, 1);
        }

        [Fact]
        public void DcOffsetShowsInUdcAndUac()
        {
            PowerItem p = Measure(10, -30);

            // Udc carries the 10 V offset, Uac the 230 V ac part, and Urms both of them: √(230² +
            // 10²) ≈ 230.2.
            Assert.Equal(10.0, p.Udc, 2);
            Assert.Equal(230.0, p.Uac, 1);
            Assert.Equal(System.Math.Sqrt(230.0 * 230.0 + 100.0), p.Urms, 1);
        }

        [Fact]
        public void SignalWithoutZeroCrossingIsMeasuredOverTheWholeInterval()
        {
            // Constant 12 V and 2 A never cross zero, so the window is all 1000 samples, 0 to 999,
            // and P = 12 × 2 = 24 W.
            double[] u = Enumerable.Repeat(12.0, 1000).ToArray();
            Wave.Store(Wave.Rate, u, Enumerable.Repeat(2.0, 1000).ToArray());
            AnalyzeData data = new Bench(1).Start().Analyze(0, 1000, 0);

            Assert.Equal(12.0, data.Powers[0].p.Urms, 6);
            Assert.Equal(12.0, data.Powers[0].p.Udc, 6);
            Assert.Equal(24.0, data.Powers[0].p.ActivePow, 6);
            Assert.Equal(0, data.ElementSourseArr[0].StartDataNo);
            Assert.Equal(999, data.ElementSourseArr[0].EndDataNo);
        }

        [Theory]
        [InlineData(1, 230.0 * 5.0)]
        [InlineData(2, 230.0 * 5.0)]
        [InlineData(3, 10.0 * 1.0)]
        public void ApparentPowerFollowsSFunction(int sFunction, double expected)
        {
            // SFunction 1 and 2 both give Urms × Irms = 1150 VA for the plain sine. SFunction 3 is
            // given a 10 V and 1 A dc part and expects S = 10 × 1 = 10, the dc product alone,
            // although the ac parts are still present.
            PowerItem p = Measure(sFunction == 3 ? 10 : 0, -30, sFunction, sFunction == 3 ? 1 : 0);

            Assert.Equal(expected, p.ApparentPow, 0);
        }

        [Fact]
        public void SynchronisationWindowHoldsWholeCyclesOfTheSource()
        {
            // element 2 is synchronised to I1 (Synchronization 2); its own U is 60 Hz
            int count = Wave.Rate / 2;
            Wave.Store(Wave.Rate, Wave.Sine(count, Wave.Rate, 230, 50, 9.09), Wave.Sine(count, Wave.Rate, 5, 50, 99.09),
                Wave.Sine(count, Wave.Rate, 230, 60, 0), Wave.Sine(count, Wave.Rate, 5, 60, 0));
            Bench bench = new Bench(2);
            bench.Elements[1].Synchronization = 2;
            // The interval starts 100 samples in and stops 100 before the end. Each window's end
            // index is one sample before the closing crossing, so 950..48949 and 450..48449 each
            // span 48000 samples.
            AnalyzeData data = bench.Start().Analyze(100, count - 200, 0);

            // U1 crosses at 950, 1950, ...: whole cycles from the first crossing in the interval to the last of the same direction
            Assert.Equal(950, data.ElementSourseArr[0].StartDataNo);
            Assert.Equal(48949, data.ElementSourseArr[0].EndDataNo);
            // I1 crosses at 450, 1450, ...
            Assert.Equal(450, data.ElementSourseArr[1].StartDataNo);
            Assert.Equal(48449, data.ElementSourseArr[1].EndDataNo);
            // The PLL frequency of element 2 follows its source I1 at 50 Hz, not its own 60 Hz
            // signals.
            Assert.Equal(50.0, data.ElementSourseArr[1].PLLFreq, 6);
        }

        [Fact]
        public void WiringFourTotals()
        {
            Wave.Store(Wave.Rate, Wave.ThreePhase(Wave.Rate, 30));
            AnalyzeData data = new Bench(3, 4).Start().Analyze(0, Wave.Rate, 0);
            SigmaPowerData sigma = data.SigmaPowers[0];

            // Three 995.9 W elements give ΣP 2987.7, ΣS 3450 and ΣQ 1725. The line voltages are √3
            // × 230 = 398.4.
            Assert.Equal(2987.7, sigma.p.ActivePow, 0);
            Assert.Equal(3450.0, sigma.p.ApparentPow, 1);
            Assert.Equal(1725.0, sigma.p.ReactivePow, 1);
            Assert.Equal(230.0, sigma.p.Urms, 1);
            Assert.Equal(398.4, sigma.delta.DeltaUabrms, 1);
            Assert.Equal(398.4, sigma.delta.DeltaUbcrms, 1);
            Assert.Equal(398.4, sigma.delta.DeltaUcarms, 1);
        }

        [Fact]
        public void WiringTwoGivesUabAndIcOfTheThirdLine()
        {
            double[][] channels = Wave.ThreePhase(Wave.Rate, 0);
            Wave.Store(Wave.Rate, channels[0], channels[1], channels[2], channels[3]);
            // Wiring 2 over two elements with zero lag. The expected ΣS is √3 / 2 × (1150 + 1150)
            // ≈ 1991.9 VA.
            AnalyzeData data = new Bench(2, 2).Start().Analyze(0, Wave.Rate, 0);
            DeltaItem delta = data.SigmaPowers[0].delta;

            // Uab = U1 - U2 of two phases 120° apart; Ic = -(I1 + I2) is the third 5 A current
            Assert.Equal(398.4, delta.DeltaUabrms, 1);
            Assert.Equal(5.000, delta.DeltaIcrms, 3);
            Assert.Equal(2 * 1150.0 * System.Math.Sqrt(3) / 2, data.SigmaPowers[0].p.ApparentPow, 1);
        }

        [Fact]
        public void WiringThreeGivesPhaseVoltagesFromLineVoltages()
        {
            double[][] phases = Wave.ThreePhase(Wave.Rate, 0);
            // U1 = Uac and U2 = Ubc, the line voltages of the two-wattmeter method
            double[] uac = phases[0].Zip(phases[4], (a, c) => a - c).ToArray();
            double[] ubc = phases[2].Zip(phases[4], (b, c) => b - c).ToArray();
            // Element 3 keeps phase c's own voltage and current as generated.
            Wave.Store(Wave.Rate, uac, phases[1], ubc, phases[3], phases[4], phases[5]);
            AnalyzeData data = new Bench(3, 3).Start().Analyze(0, Wave.Rate, 0);
            DeltaItem delta = data.SigmaPowers[0].delta;

            // Wiring 3 recovers each phase voltage, 398.4 / √3 = 230, from the line voltages.
            Assert.Equal(230.0, delta.DeltaUarms, 1);
            Assert.Equal(230.0, delta.DeltaUbrms, 1);
            Assert.Equal(230.0, delta.DeltaUcrms, 1);
        }

        [Fact]
        public void TagsAndDataMatchInOrder()
        {
            Wave.Store(Wave.Rate, Wave.ThreePhase(Wave.Rate / 5, 30));
            Bench bench = new Bench(3, 4);
            // These two ranges are set so that the status checks below find over-range values on
            // elements 1 and 3, while element 2 keeps its defaults.
            bench.System.ElementData[0].U_Range = 100;
            bench.System.ElementData[2].I_Range = 5;
            AnalyzeData data = bench.Start().Analyze(0, Wave.Rate / 5, 0);

            List<TagInfo> tags = data.MakeTags();
            // One spare 8-byte slot is filled with 0xAA. MakeData must write exactly tags.Count
            // doubles, so the first spare byte stays 0xAA while the last byte of the final slot
            // changes.
            byte[] buffer = Enumerable.Repeat((byte)0xAA, tags.Count * 8 + 8).ToArray();
            Provider provider = new Provider();
            data.MakeData(provider, buffer);

            // Indexes run from 0 to Count − 1 in order, names are unique, and every index gets
            // exactly one status.
            Assert.Equal(Enumerable.Range(0, tags.Count), tags.Select(t => t.Index));
            Assert.Equal(tags.Count, tags.Select(t => t.Name).Distinct().Count());
            Assert.Equal(Enumerable.Range(0, tags.Count), provider.Statuses.Keys.OrderBy(k => k));
            Assert.Equal(0xAA, buffer[tags.Count * 8]);
            Assert.NotEqual(0xAA, buffer[tags.Count * 8 - 1]);
            int p = tags.Single(t => t.Name == "E1:P").Index;
            // Each value is read back as the double at byte offset index × 8.
            Assert.Equal(data.Powers[0].p.ActivePow, System.BitConverter.ToDouble(buffer, p * 8));
            int urms = tags.Single(t => t.Name == "E1:Urms").Index;
            Assert.Equal(DataStatus.RangeUPkPlus, provider.Statuses[urms]);
            Assert.Equal(DataStatus.Normal, provider.Statuses[tags.Single(t => t.Name == "E2:Urms").Index]);
            // the Σ group over E1..E3 takes E1's U and E3's I over range
            Assert.Equal(DataStatus.ValueOutOfRange, provider.Statuses[tags.Single(t => t.Name == "SA:Urms").Index]);
            Assert.Equal(DataStatus.ValueOutOfRange, provider.Statuses[tags.Single(t => t.Name == "SA:Irms").Index]);
            int ups = tags.Single(t => t.Name == "HA:Ups").Index;
            Assert.Equal(data.SigmaHarmonics[0].Ups, System.BitConverter.ToDouble(buffer, ups * 8));

            // no load: S is 0, so ΣPF and ΣPhi have no value
            double[][] noLoad = Wave.ThreePhase(Wave.Rate / 5, 30);
            for (int e = 0; e < 3; e++)
            {
                noLoad[2 * e + 1] = new double[Wave.Rate / 5];
            }
            Wave.Store(Wave.Rate, noLoad);
            provider = new Provider();
            // The tags from the first run are reused to find SA:PF, so this Bench must give the
            // same tag layout as the first one.
            new Bench(3, 4).Start().Analyze(0, Wave.Rate / 5, 0).MakeData(provider, buffer);
            Assert.Equal(DataStatus.Nan, provider.Statuses[tags.Single(t => t.Name == "SA:PF").Index]);

            ETAData eta = new ETAData() { ETA = 0.95 };
            int etaIndex = 0, index = 0;
            // MakeTags for one ETA element yields a single tag.
            Assert.Single(eta.MakeTags(1, new ETAElement() { PRange = 100 }, ref etaIndex));
            eta.MakeData(buffer, ref index);
            Assert.Equal(8, index);
            // ETA 0.95 is written as 95.0 in the first slot, and index advances by 8 bytes.
            Assert.Equal(95.0, System.BitConverter.ToDouble(buffer, 0), 9);

            // Flicker data is exported with no analysis run. Its last slot holds NaN, and MakeData
            // writes nothing past its own tag count.
            FlickAnalyzeData flick = new FlickAnalyzeData(bench.System, FilterDataModel.Instance);
            int flickTags = flick.MakeTags().Count;
            buffer = Enumerable.Repeat((byte)0xAA, flickTags * 8 + 8).ToArray();
            flick.MakeData(buffer);
            Assert.Equal(0xAA, buffer[flickTags * 8]);
            Assert.True(double.IsNaN(System.BitConverter.ToDouble(buffer, flickTags * 8 - 8)));
        }
    }
}
