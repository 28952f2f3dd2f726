/*
 * Builds three-phase test signals, loads them into the shared FilterDataModel store and prints
 * one-second analysis results for three elements and one Σ group. Six sine channels are generated
 * as voltage/current pairs, with phases 120° apart and each current 30° behind its voltage. A
 * PowerAnalyzer is configured with Setup, SetFunctionList and InitAvg, in that order. AnalyzeData
 * then runs once per interval on consecutive blocks of samples.
 */
using System;
using System.Collections.Generic;
using MelviRix.Power.Base;
using MelviRix.Power.Math;

namespace MelviRix.Power.Math.Example
{
    /// <summary>
    /// Three elements in one Σ group of wiring 4: 230 V / 5 A at 50 Hz, current lagging 30°, sampled at 100 kHz.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Each interval is rate samples, which is 1 s or 50 cycles of 50 Hz; the same rate
            // sets the sample interval given to SetData.
            const int rate = 100000;
            const int intervalCount = 3;

            // 1000 ms matches the rate-sample blocks passed to AnalyzeData.
            AnalyzeParam param = new AnalyzeParam() { AnalyzeInterval = 1000 };
            SystemElement system = new SystemElement();
            List<ProjectElementSetting> elements = new List<ProjectElementSetting>();
            FunctionSettingDataModel functions = new FunctionSettingDataModel();
            for (int e = 0; e < 3; e++)
            {
                // Element e takes channel 2e for voltage and 2e+1 for current, so element 3 reads
                // channels 4 and 5. The power range 6000 is 600 × 10.
                system.ElementData.Add(new Element() { U_ChIndex = 2 * e, I_ChIndex = 2 * e + 1, U_Range = 600, I_Range = 10, P_Range = 6000 });
                elements.Add(new ProjectElementSetting() { URealRange = 600000, IRealRange = 10000, Wiring = 4 });
                functions.ListHarmonicGroup.Add(new HarmonicGroupDataModel() { HMaxOrder = 40, ThdFunction = 1, IsCalcHarm = true });
            }
            // Wiring 4 is WiringType.PH3W3Wire. EAIndex 0 starts the group at the first element,
            // and PRange 18000 is three times the per-element 6000.
            system.SigmaElementData.Add(new SigmaElement() { EAIndex = 0, Wiring = 4, URange = 600, IRange = 10, PRange = 18000 });
            MonitorSetModel monitor = new MonitorSetModel();

            // channels U1, I1, U2, I2, U3, I3
            double[][] channels = new double[6][];
            for (int ch = 0; ch < 6; ch++)
            {
                channels[ch] = new double[intervalCount * rate];
                // Peak equals rms × √2: 230 V rms gives about 325.3 V peak, and 5 A gives about
                // 7.07 A.
                double amplitude = ch % 2 == 0 ? 230 * System.Math.Sqrt(2) : 5 * System.Math.Sqrt(2);
                // Integer ch / 2 is the element number. Channel 3 (I2), for example, gets -120 -
                // 30 = -150°.
                double phase = -120.0 * (ch / 2) - (ch % 2 == 0 ? 0 : 30.0);
                for (int n = 0; n < channels[ch].Length; n++)
                {
                    // Sample n lies at time n / rate, so one 50 Hz cycle spans 2000 samples.
                    channels[ch][n] = amplitude * System.Math.Sin(2 * System.Math.PI * 50 * n / rate + phase * System.Math.PI / 180);
                }
            }
            // With origin 0, each absolute sample number equals its array index.
            FilterDataModel.Instance.SetData(0, 1.0 / rate, channels);

            PowerAnalyzer analyzer = new PowerAnalyzer();
            analyzer.Setup(param, system, elements, monitor);
            analyzer.SetFunctionList(functions);
            analyzer.InitAvg(functions.ListHarmonicGroup);

            DateTime analyzeTime = DateTime.Now;
            for (int t = 0; t < intervalCount; t++)
            {
                AnalyzeData data;
                // The cast to long keeps t * rate from overflowing int. For these signals S = 230
                // × 5 = 1150 VA, P = 1150·cos30° ≈ 995.9 W, Q = 575 var and PF ≈ 0.8660.
                analyzer.AnalyzeData(FilterDataModel.Instance, monitor, (long)t * rate, rate, t, new int[6], out data, ref analyzeTime);

                Console.WriteLine("Interval {0}", t + 1);
                for (int e = 0; e < 3; e++)
                {
                    PowerItem p = data.Powers[e].p;
                    Console.WriteLine("  E{0}: Urms {1:F1} V  Irms {2:F3} A  P {3:F1} W  S {4:F1} VA  Q {5:F1} var  PF {6:F4}  Phi {7:F1}°  fU {8:F2} Hz",
                        e + 1, p.Urms, p.Irms, p.ActivePow, p.ApparentPow, p.ReactivePow, p.PF, p.Phase, p.UFreq);
                }
                // For phase voltages of 230 V spaced 120° apart, each phase-to-phase difference
                // has rms 230·√3 ≈ 398.4 V.
                SigmaPowerData sigma = data.SigmaPowers[0];
                Console.WriteLine("  Σ:  Urms {0:F1} V  Irms {1:F3} A  P {2:F1} W  S {3:F1} VA  Q {4:F1} var  Uab {5:F1} V  Ubc {6:F1} V  Uca {7:F1} V",
                    sigma.p.Urms, sigma.p.Irms, sigma.p.ActivePow, sigma.p.ApparentPow, sigma.p.ReactivePow,
                    sigma.delta.DeltaUabrms, sigma.delta.DeltaUbcrms, sigma.delta.DeltaUcarms);
            }
        }
    }
}
