using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Power.Base;
using Xunit;

// FilterDataModel.Instance and SmoothData.Instance are shared by every analyzer
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviRix.Power.Math.Tests
{
    /// <summary>
    /// Settings and a PowerAnalyzer as a host program joins them: element i reads U from channel 2i and I from 2i+1.
    /// </summary>
    internal class Bench
    {
        /// <summary>
        /// Rated 230 V and 5 A match the amplitudes that Wave.ThreePhase generates.
        /// </summary>
        public AnalyzeParam Param = new AnalyzeParam() { AnalyzeInterval = 1000, RatedU = 230, RatedI = 5 };
        public SystemElement System = new SystemElement();
        public List<ProjectElementSetting> Elements = new List<ProjectElementSetting>();
        public FunctionSettingDataModel Functions = new FunctionSettingDataModel();
        public MonitorSetModel Monitor = new MonitorSetModel() { RatedU = 230, RatedI = 5 };
        public PowerAnalyzer Analyzer = new PowerAnalyzer();

        public Bench(int elementCount, int wiring = 0)
        {
            for (int e = 0; e < elementCount; e++)
            {
                // P_Range is 6000 = 600 × 10. URealRange and IRealRange hold the same 600 V and 10
                // A times 1000, as RangeType counts.
                System.ElementData.Add(new Element() { U_ChIndex = 2 * e, I_ChIndex = 2 * e + 1, U_Range = 600, I_Range = 10, P_Range = 6000 });
                Elements.Add(new ProjectElementSetting() { URealRange = 600000, IRealRange = 10000, Wiring = wiring });
                Functions.ListHarmonicGroup.Add(new HarmonicGroupDataModel() { HMaxOrder = 40, ThdFunction = 1, IsCalcHarm = true, IPWHCStart = 14, IPWHCEnd = 40, IPOHCStart = 21, IPOHCEnd = 39 });
            }
            // The sigma element exists only for a wiring above 0. Its PRange of 18000 is three
            // elements of 600 × 10.
            if (wiring > 0)
            {
                System.SigmaElementData.Add(new SigmaElement() { EAIndex = 0, Wiring = wiring, URange = 600, IRange = 10, PRange = 18000 });
            }
        }

        public Bench Start()
        {
            // Tests call Start once, before any Analyze. It returns this so a test can write new
            // Bench(n).Start().Analyze(...).
            Analyzer.Setup(Param, System, Elements, Monitor);
            Analyzer.SetFunctionList(Functions);
            Analyzer.InitAvg(Functions.ListHarmonicGroup);
            return this;
        }

        /// <summary>
        /// Analysis time handed to AnalyzeData; it moves on by each interval.
        /// </summary>
        public DateTime Time = new DateTime(2026, 1, 1);

        public AnalyzeData Analyze(long startNo, int dataNum, long analyzedTimes)
        {
            AnalyzeData data;
            // One int per channel, two per element.
            Analyzer.AnalyzeData(FilterDataModel.Instance, Monitor, startNo, dataNum, analyzedTimes, new int[2 * Elements.Count], out data, ref Time);
            return data;
        }
    }

    internal static class Wave
    {
        /// <summary>
        /// 100 kHz gives 2000 samples per 50 Hz cycle.
        /// </summary>
        public const int Rate = 100000;

        /// <summary>
        /// Phase (degrees) of half a sample at 50 Hz: the zero crossings fall between samples.
        /// </summary>
        public const double HalfSample = 0.09;

        /// <summary>
        /// rms * sqrt2 * sin(2 pi f t + phase) + dc, plus harmonics given as (order, rms).
        /// </summary>
        public static double[] Sine(int count, int rate, double rms, double freq, double phaseDeg, double dc = 0, params (double order, double rms)[] harmonics)
        {
            double[] x = new double[count];
            for (int n = 0; n < count; n++)
            {
                // t is taken from n each time, so rounding does not build up over long signals.
                double t = (double)n / rate;
                x[n] = dc + rms * System.Math.Sqrt(2) * System.Math.Sin(2 * System.Math.PI * freq * t + phaseDeg * System.Math.PI / 180);
                foreach (var h in harmonics)
                {
                    // The harmonic's phase is order × phaseDeg, so it moves with the fundamental
                    // as a time shift would. For example, the 3rd harmonic of a 10° fundamental
                    // sits at 30°.
                    x[n] += h.rms * System.Math.Sqrt(2) * System.Math.Sin(2 * System.Math.PI * freq * h.order * t + h.order * phaseDeg * System.Math.PI / 180);
                }
            }
            return x;
        }

        /// <summary>
        /// Balanced three-phase U (230 V) and I (5 A lagging lagDeg) on elements 1..3, with U of phase B scaled.
        /// </summary>
        public static double[][] ThreePhase(int count, double lagDeg, double phaseBScale = 1.0)
        {
            double[][] channels = new double[6][];
            for (int e = 0; e < 3; e++)
            {
                // Element e sits at -120e degrees (0, -120, -240). Only element 1 is scaled by
                // phaseBScale.
                channels[2 * e] = Sine(count, Rate, 230 * (e == 1 ? phaseBScale : 1.0), 50, HalfSample - 120 * e);
                // Each current lags its own voltage by lagDeg.
                channels[2 * e + 1] = Sine(count, Rate, 5, 50, HalfSample - 120 * e - lagDeg);
            }
            return channels;
        }

        /// <summary>
        /// Intervals of count samples, the rms of interval k scaled by scales[k].
        /// </summary>
        public static double[] Steps(int count, double rms, double phaseDeg, params double[] scales)
        {
            double[] x = Sine(count * scales.Length, Rate, rms, 50, phaseDeg);
            for (int n = 0; n < x.Length; n++)
            {
                // n / count picks the interval: with count 1000, sample 2500 takes scales[2]. The
                // sine itself runs on unbroken, so only the amplitude steps.
                x[n] *= scales[n / count];
            }
            return x;
        }

        public static void Store(int rate, params double[][] channels)
        {
            // 1.0 / rate is the sample interval. Every analyzer reads this one store, so each
            // Store replaces the input of what the test analyzes next.
            FilterDataModel.Instance.SetData(0, 1.0 / rate, channels);
        }
    }

    /// <summary>
    /// The host program's receiver of the value statuses.
    /// </summary>
    internal class Provider : IDataProvider
    {
        public Dictionary<int, DataStatus> Statuses = new Dictionary<int, DataStatus>();

        public void SetDataStatus(int tagIndex, DataStatus status)
        {
            // A tag may get its status only once; a second call fails the test.
            Assert.False(Statuses.ContainsKey(tagIndex));
            Statuses[tagIndex] = status;
        }
    }
}
