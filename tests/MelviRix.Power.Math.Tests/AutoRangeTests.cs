/*
 * Tests AutoRangeDataModel against one shared analysis of a three-element 230 V / 5 A signal. Each
 * test builds a six-channel device whose ranges and scaling factors set what the inputs look like.
 * It then runs AutoRange a set number of times on that same analysis. Finally it checks the ranges
 * left on the device and those added to the list given to Setup. The cases cover how many calls
 * come before a change, moves up and down, the ends of each device type's range ladder, and a
 * wiring setting.
 */
using System.Collections.Generic;
using System.Linq;
using MelviRix.Osci;
using MelviRix.Power.Base;
using Xunit;

namespace MelviRix.Power.Math.Tests
{
    public class AutoRangeTests
    {
        /// <summary>
        /// Analysis of 230 V / 5 A on three elements.
        /// </summary>
        private static readonly AnalyzeData Data = Analyze();

        private static AnalyzeData Analyze()
        {
            Wave.Store(Wave.Rate, Wave.ThreePhase(Wave.Rate / 10, 30));
            return new Bench(3).Start().Analyze(0, Wave.Rate / 10, 0);
        }

        /// <summary>
        /// The channels see U / uA and I / iA.
        /// </summary>
        private static OsciDevice Device(RangeType uRange, RangeType iRange, double uA = 1, double iA = 1)
        {
            OsciDevice device = new OsciDevice();
            for (int ch = 0; ch < 6; ch++)
            {
                // Even indexes carry U and odd ones I, so ChNo 1, 3, 5 are voltage channels and 2,
                // 4, 6 current channels.
                device.Channels.Add(new OsciChannel() { ChNo = ch + 1, Range = ch % 2 == 0 ? uRange : iRange, A = ch % 2 == 0 ? uA : iA });
            }
            return device;
        }

        /// <summary>
        /// AutoRange called count times; returns the ranges handed on.
        /// </summary>
        private static List<OsciChannel> AutoRange(OsciDevice device, OsciDeviceType type, int count, int wiring = 0)
        {
            List<ProjectElementSetting> elements = Enumerable.Range(0, 3).Select(e => new ProjectElementSetting() { Wiring = wiring }).ToList();
            List<OsciChannel> newRanges = new List<OsciChannel>();
            AutoRangeDataModel model = new AutoRangeDataModel();
            // Setup comes before any AutoRange call; newRanges is the list the model adds its
            // changed channels to.
            model.Setup(device, type, elements, newRanges);
            for (int t = 0; t < count; t++)
            {
                model.AutoRange(Data);
            }
            return newRanges;
        }

        [Fact]
        public void RangeMovesUpAfterMoreThanTenAgreeingCalls()
        {
            // 230 V rms / 325 V peak on the 100 V range
            OsciDevice device = Device(RangeType.R100000, RangeType.R20000);
            Assert.Empty(AutoRange(device, OsciDeviceType.PA4000DSP, 10));
            Assert.Equal(RangeType.R100000, device.Channels[0].Range);

            device = Device(RangeType.R100000, RangeType.R20000);
            List<OsciChannel> newRanges = AutoRange(device, OsciDeviceType.PA4000DSP, 11);

            Assert.Equal(new[] { 1, 3, 5 }, newRanges.Select(c => c.ChNo));
            // 200 V is still below the 325 V peak, so 500 V (R500000) is the expected range, while
            // 5 A fits 20 A and current is left alone.
            Assert.All(newRanges, c => Assert.Equal(RangeType.R500000, c.Range));
            Assert.Equal(RangeType.R500000, device.Channels[0].Range);
            Assert.Equal(RangeType.R20000, device.Channels[1].Range);
        }

        [Fact]
        public void RangeMovesDownForASmallSignal()
        {
            OsciDevice device = Device(RangeType.R2000000, RangeType.R200000);
            List<OsciChannel> newRanges = AutoRange(device, OsciDeviceType.PA4000DSP, 11);

            // Expected result: voltage goes one step from 2000 V to 1000 V, current from 200 A to
            // 20 A, and all six channels are handed on.
            Assert.Equal(RangeType.R1000000, device.Channels[0].Range);
            Assert.Equal(RangeType.R20000, device.Channels[1].Range);
            Assert.Equal(6, newRanges.Count);
        }

        [Theory]
        [InlineData(OsciDeviceType.PA2200, RangeType.R200000, RangeType.R500000, RangeType.R100)]
        [InlineData(OsciDeviceType.PA4000DSP, RangeType.R1000000, RangeType.R2000000, RangeType.R200)]
        public void DeviceLaddersEndAtTheirRanges(OsciDeviceType type, RangeType belowTop, RangeType top, RangeType bottom)
        {
            // 2300 V and 500 A: no range up the ladder holds them, so U and I end at the top
            OsciDevice device = Device(belowTop, RangeType.R100000, 0.1, 0.01);
            AutoRange(device, type, 11);
            Assert.Equal(top, device.Channels[0].Range);
            Assert.Equal(RangeType.R200000, device.Channels[1].Range);

            // 2.3 mV and 10 mA: no range down the ladder is small enough, so U and I end at the bottom
            device = Device(RangeType.R200, RangeType.R1000, 1e5, 500);
            AutoRange(device, type, 11);
            Assert.Equal(bottom, device.Channels[0].Range);
            Assert.Equal(bottom, device.Channels[1].Range);
        }

        [Fact]
        public void WiringGroupMovesAllItsChannels()
        {
            OsciDevice device = Device(RangeType.R100000, RangeType.R20000);
            // Wiring 4 is set on all three elements; the test expects the same three voltage
            // channels to move.
            List<OsciChannel> newRanges = AutoRange(device, OsciDeviceType.PA4000DSP, 11, 4);

            Assert.Equal(new[] { 1, 3, 5 }, newRanges.Select(c => c.ChNo));
            Assert.All(device.Channels.Where(c => c.ChNo % 2 == 1), c => Assert.Equal(RangeType.R500000, c.Range));
        }
    }
}
