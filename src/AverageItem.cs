/*
 * Keeps running averages of power-analysis readings: one averaging object per element, per
 * harmonic-enabled element and per sigma element. AverageItem.Setup reads the averaging type and
 * constant from the monitor settings. It builds AvgElementItem, AvgHarmItem and AvgDeltaItem
 * objects only when the type is exponential or linear and the constant is positive. Each object
 * keeps history arrays sized to that constant and pre-filled with NaN. Exponential averaging uses
 * only slot 0 as the previous result. Linear averaging shifts the window one slot left, writes the
 * newest reading at the end and averages the whole window through AvgFunctions.
 */
using MelviRix.Osci;
using MelviRix.Power.Base;
using System;
using System.Collections.ObjectModel;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// Holds the averaging state for a whole system; every array property is null until Setup runs.
    /// </summary>
    public class AverageItem
    {
        /// <summary>
        /// Basic values shown for PowerAnalyze
        /// </summary>
        public AvgElementItem[] ElementItems { get; set; }

        /// <summary>
        /// Harmonic in order shown for PowerAnalyze
        /// </summary>
        public AvgHarmItem[] HarmItems { get; set; }

        /// <summary>
        /// One entry per sigma element, each built with that sigma element's wiring.
        /// </summary>
        public AvgDeltaItem[] DeltaItems { get; set; }

        /// <summary>
        /// Real values shown in the utility or Monitoring
        /// </summary>
        public AvgElementValue[] ElementValues { get; set; }

        /// <summary>
        /// Settings kept from the last Setup call.
        /// </summary>
        private SystemElement systemSetting;
        private MonitorSetModel monitorSetting;
        private ObservableCollection<HarmonicGroupDataModel> harmSetting;

        public AverageItem()
        { }

        /// <summary>
        /// Setup all parameters
        /// </summary>
        public void Setup(SystemElement systemSetting, MonitorSetModel monitorSetting, ObservableCollection<HarmonicGroupDataModel> harmSetting)
        {
            this.systemSetting = systemSetting;
            this.harmSetting = harmSetting;
            this.monitorSetting = monitorSetting;
            // Arrays get one slot per element in ElementData, and DeltaItems one per sigma
            // element; calling Setup again replaces them and discards every average history.
            ElementItems = new AvgElementItem[systemSetting.ElementData.Count];
            HarmItems = new AvgHarmItem[systemSetting.ElementData.Count];
            ElementValues = new AvgElementValue[systemSetting.ElementData.Count];
            DeltaItems = new AvgDeltaItem[systemSetting.SigmaElementData.Count];

            int avgLength = 0;
            // Both averaging types size the history buffers by AvgConstant. Any other type leaves
            // avgLength at 0.
            if (monitorSetting.AvgType == (Int32)AverageTypes.Expon)
            {
                avgLength = monitorSetting.AvgConstant;
            }
            else if (monitorSetting.AvgType == (Int32)AverageTypes.Line)
            {
                avgLength = monitorSetting.AvgConstant;
            }

            // With avgLength 0 or below, all four arrays are allocated but every entry stays null.
            if (avgLength > 0)
            {
                for (int i = 0; i < systemSetting.ElementData.Count; i++)
                {
                    ElementItems[i] = new AvgElementItem();
                    ElementItems[i].Setup((AverageTypes)monitorSetting.AvgType, monitorSetting.AvgConstant, avgLength);
                    ElementValues[i] = new AvgElementValue();

                    // harmSetting is indexed by element, so it needs at least as many entries as
                    // ElementData. Elements without harmonic calculation get a null HarmItems
                    // entry.
                    if (harmSetting[i].IsCalcHarm == true)
                    {
                        HarmItems[i] = new AvgHarmItem();
                        HarmItems[i].Setup((AverageTypes)monitorSetting.AvgType, monitorSetting.AvgConstant, harmSetting[i].HMaxOrder, avgLength);
                    }
                    else
                    {
                        HarmItems[i] = null;
                    }
                }

                for (int i = 0; i < systemSetting.SigmaElementData.Count; i++)
                {
                    DeltaItems[i] = new AvgDeltaItem();
                    // The sigma element's Wiring number is cast to WiringType for its delta item.
                    DeltaItems[i].Setup((WiringType)systemSetting.SigmaElementData[i].Wiring,
                        (AverageTypes)monitorSetting.AvgType, monitorSetting.AvgConstant, avgLength);
                }
            }
        }
    }

    /// <summary>
    /// Keeps a history buffer for each of twelve basic element readings.
    /// </summary>
    public class AvgElementItem
    {
        private AverageTypes avgType;
        /// <summary>
        /// Smoothing constant passed to AvgFunctions.CalcExp; it is 2 until Setup runs.
        /// </summary>
        private int avgConstant;
        /// <summary>
        /// Length of every history array; 0 until Setup runs, and CalcExpAvg and CalcLinAvg index
        /// slots that exist only when it is at least 1.
        /// </summary>
        private int avgLength;

        /// <summary>
        /// Voltage in RMS(V)
        /// </summary>
        public double[] Urms { get; set; }

        /// <summary>
        /// Voltage Placeholder
        /// </summary>
        public double[] Umn { get; set; }

        /// <summary>
        /// DC Component Voltage(V)
        /// </summary>
        public double[] Udc { get; set; }

        /// <summary>
        /// AC Component Voltage(V)
        /// </summary>
        public double[] Uac { get; set; }

        /// <summary>
        /// Current in RMS(A)
        /// </summary>
        public double[] Irms { get; set; }

        /// <summary>
        /// DC current(A)
        /// </summary>
        public double[] Idc { get; set; }
        /// <summary>
        /// AC component of Current(A)
        /// </summary>
        public double[] Iac { get; set; }

        /// <summary>
        /// Placeholder current(A)
        /// </summary>
        public double[] Imn { get; set; }

        /// <summary>
        /// Active Power(W)
        /// </summary>
        public double[] ActivePow { get; set; }

        /// <summary>
        /// Frequency of Voltage(Hz)
        /// </summary>
        public double[] UFreq { get; set; }

        /// <summary>
        /// Frequency of current(Hz)
        /// </summary>
        public double[] IFreq { get; set; }

        /// <summary>
        /// PLL synchronous frequency(Hz)
        /// </summary>
        public double[] PllFreq { get; set; }

        public AvgElementItem()
        {
            avgType = AverageTypes.None;
            avgConstant = 2;
            avgLength = 0;
        }

        /// <summary>
        /// Replaces all twelve buffers with new arrays of avgLength slots, each set to NaN,
        /// discarding any earlier history.
        /// </summary>
        public void Setup(AverageTypes avgType, int avgConstant, int avgLength)
        {
            this.avgType = avgType;
            this.avgConstant = avgConstant;
            this.avgLength = avgLength;

            Urms = new double[avgLength];
            Umn = new double[avgLength];
            Udc = new double[avgLength];
            Uac = new double[avgLength];
            Irms = new double[avgLength];
            Idc = new double[avgLength];
            Iac = new double[avgLength];
            Imn = new double[avgLength];
            ActivePow = new double[avgLength];
            UFreq = new double[avgLength];
            IFreq = new double[avgLength];
            PllFreq = new double[avgLength];
            for (int i = 0; i < avgLength; i++)
            {
                Urms[i] = double.NaN;
                Umn[i] = double.NaN;
                Udc[i] = double.NaN;
                Uac[i] = double.NaN;
                Irms[i] = double.NaN;
                Idc[i] = double.NaN;
                Iac[i] = double.NaN;
                Imn[i] = double.NaN;
                ActivePow[i] = double.NaN;
                UFreq[i] = double.NaN;
                IFreq[i] = double.NaN;
                PllFreq[i] = double.NaN;
            }
        }

        /// <summary>
        /// Slot 0 of each buffer holds the previous average, which CalcExp combines with the new
        /// reading in p using avgConstant. The result is written back to slot 0 and returned. On
        /// the first call slot 0 is still NaN from Setup. ApparentPow, ReactivePow, PF and Phase
        /// stay at 0 in the returned value.
        /// </summary>
        public AvgElementValue CalcExpAvg(PowerItem p)
        {
            AvgElementValue aev = new AvgElementValue();

            aev.Urms = AvgFunctions.CalcExp(p.Urms, Urms[0], avgConstant);
            aev.Umn = AvgFunctions.CalcExp(p.Umn, Umn[0], avgConstant);
            aev.Udc = AvgFunctions.CalcExp(p.Udc, Udc[0], avgConstant);
            aev.Uac = AvgFunctions.CalcExp(p.Uac, Uac[0], avgConstant);
            aev.Irms = AvgFunctions.CalcExp(p.Irms, Irms[0], avgConstant);
            aev.Idc = AvgFunctions.CalcExp(p.Idc, Idc[0], avgConstant);
            aev.Iac = AvgFunctions.CalcExp(p.Iac, Iac[0], avgConstant);
            aev.Imn = AvgFunctions.CalcExp(p.Imn, Imn[0], avgConstant);
            aev.ActivePow = AvgFunctions.CalcExp(p.ActivePow, ActivePow[0], avgConstant);
            aev.UFreq = AvgFunctions.CalcExp(p.UFreq, UFreq[0], avgConstant);
            aev.IFreq = AvgFunctions.CalcExp(p.IFreq, IFreq[0], avgConstant);
            aev.PllFreq = AvgFunctions.CalcExp(p.fPLL, PllFreq[0], avgConstant);
            Urms[0] = aev.Urms;
            Umn[0] = aev.Umn;
            Udc[0] = aev.Udc;
            Uac[0] = aev.Uac;
            Irms[0] = aev.Irms;
            Idc[0] = aev.Idc;
            Iac[0] = aev.Iac;
            Imn[0] = aev.Imn;
            ActivePow[0] = aev.ActivePow;
            UFreq[0] = aev.UFreq;
            IFreq[0] = aev.IFreq;
            PllFreq[0] = aev.PllFreq;

            return aev;
        }

        /// <summary>
        /// Sliding-window average. InitLineAvg first drops the oldest sample at index 0; then the
        /// newest reading goes into the last slot and each buffer is averaged with CalcAvg. For
        /// example, with avgLength 3 and Urms holding [a, b, c], a new value d leaves [b, c, d].
        /// Until the window has filled, earlier slots still hold NaN from Setup.
        /// </summary>
        public AvgElementValue CalcLinAvg(PowerItem p)
        {
            AvgElementValue aev = new AvgElementValue();

            InitLineAvg();
            Urms[avgLength - 1] = p.Urms;
            Umn[avgLength - 1] = p.Umn;
            Udc[avgLength - 1] = p.Udc;
            Uac[avgLength - 1] = p.Uac;
            Irms[avgLength - 1] = p.Irms;
            Idc[avgLength - 1] = p.Idc;
            Iac[avgLength - 1] = p.Iac;
            Imn[avgLength - 1] = p.Imn;
            ActivePow[avgLength - 1] = p.ActivePow;
            UFreq[avgLength - 1] = p.UFreq;
            IFreq[avgLength - 1] = p.IFreq;
            PllFreq[avgLength - 1] = p.fPLL;

            aev.Urms = AvgFunctions.CalcAvg(Urms);
            aev.Umn = AvgFunctions.CalcAvg(Umn);
            aev.Udc = AvgFunctions.CalcAvg(Udc);
            aev.Uac = AvgFunctions.CalcAvg(Uac);
            aev.Irms = AvgFunctions.CalcAvg(Irms);
            aev.Idc = AvgFunctions.CalcAvg(Idc);
            aev.Iac = AvgFunctions.CalcAvg(Iac);
            aev.Imn = AvgFunctions.CalcAvg(Imn);
            aev.ActivePow = AvgFunctions.CalcAvg(ActivePow);
            aev.UFreq = AvgFunctions.CalcAvg(UFreq);
            aev.IFreq = AvgFunctions.CalcAvg(IFreq);
            aev.PllFreq = AvgFunctions.CalcAvg(PllFreq);

            return aev;
        }

        /// <summary>
        /// Shifts every buffer one slot toward index 0. The last slot keeps its old value until the
        /// caller overwrites it, and with avgLength 1 nothing moves.
        /// </summary>
        public void InitLineAvg()
        {
            for (int i = 0; i < avgLength - 1; i++)
            {
                Urms[i] = Urms[i + 1];
                Umn[i] = Umn[i + 1];
                Udc[i] = Udc[i + 1];
                Uac[i] = Uac[i + 1];
                Irms[i] = Irms[i + 1];
                Idc[i] = Idc[i + 1];
                Iac[i] = Iac[i + 1];
                Imn[i] = Imn[i + 1];
                ActivePow[i] = ActivePow[i + 1];
                UFreq[i] = UFreq[i + 1];
                IFreq[i] = IFreq[i + 1];
                PllFreq[i] = PllFreq[i + 1];
            }
        }
    }

    /// <summary>
    /// Averaged results from AvgElementItem. CalcExpAvg and CalcLinAvg set every property except
    /// ApparentPow, ReactivePow, PF and Phase.
    /// </summary>
    public class AvgElementValue
    {
        #region 1. public properties
        public double Urms { get; set; }
        public double Umn { get; set; }
        public double Udc { get; set; }
        public double Uac { get; set; }
        public double Irms { get; set; }
        public double Idc { get; set; }
        public double Iac { get; set; }
        public double Imn { get; set; }
        public double ActivePow { get; set; }
        public double UFreq { get; set; }
        public double IFreq { get; set; }
        public double PllFreq { get; set; }
        public double ApparentPow { get; set; }
        public double ReactivePow { get; set; }
        public double PF { get; set; }
        public double Phase { get; set; }
        #endregion

        #region 2. Constructor
        public AvgElementValue()
        { }
        #endregion
    }

    /// <summary>
    /// Keeps history buffers for harmonic voltage, current, power and phase for each harmonic
    /// order, plus one buffer for Qfnd.
    /// </summary>
    public class AvgHarmItem
    {
        private AverageTypes avgType;
        private int avgConstant;
        private int avgLength;

        /// <summary>
        /// RMS values for harmonic voltage with different orders
        /// </summary>
        public double[][] Uk { get; set; }

        /// <summary>
        /// RMS values for harmonic current with different orders
        /// </summary>
        public double[][] Ik { get; set; }

        /// <summary>
        /// Power calculated 
        /// </summary>
        public double[][] Pk { get; set; }

        /// <summary>
        /// Phase Difference of Harmonics
        /// </summary>
        public double[][] Phik { get; set; }

        /// <summary>
        /// A single history buffer, not one per order, for the Qfnd value of HarmonicData.
        /// </summary>
        public double[] Qfndk { get; set; }

        public AvgHarmItem()
        {
            avgType = AverageTypes.None;
            avgConstant = 2;
            avgLength = 0;
        }

        /// <summary>
        /// Setup the parameters
        /// </summary>
        public void Setup(AverageTypes avgType, int avgConstant, int order, int avgLength)
        {
            this.avgType = avgType;
            this.avgConstant = avgConstant;
            this.avgLength = avgLength;
            // order sets the number of harmonic rows, and each row gets avgLength NaN slots, so
            // Uk[n][j] is sample j of order index n.
            Uk = new double[order][];
            Ik = new double[order][];
            Pk = new double[order][];
            Phik = new double[order][];
            for (int i = 0; i < order; i++)
            {
                Uk[i] = new double[avgLength];
                Ik[i] = new double[avgLength];
                Pk[i] = new double[avgLength];
                Phik[i] = new double[avgLength];
                for (int j = 0; j < avgLength; j++)
                {
                    Uk[i][j] = double.NaN;
                    Ik[i][j] = double.NaN;
                    Pk[i][j] = double.NaN;
                    Phik[i][j] = double.NaN;
                }
            }

            Qfndk = new double[avgLength];
            for (int j = 0; j < avgLength; j++)
            {
                Qfndk[j] = double.NaN;
            }
        }

        /// <summary>
        /// Calculate exponential Meaning
        /// </summary>
        public void CalcExpAvg(HarmonicData h)
        {
            // Averages in place: each order's value in h is replaced by its exponential average,
            // which also becomes the new slot 0. h.U, h.I, h.P and h.Phi need at least as many
            // entries as Uk has rows; any extra entries are left unchanged.
            for (int i = 0; i < Uk.Length; i++)
            {
                h.U[i] = AvgFunctions.CalcExp(h.U[i], Uk[i][0], avgConstant);
                h.I[i] = AvgFunctions.CalcExp(h.I[i], Ik[i][0], avgConstant);
                h.P[i] = AvgFunctions.CalcExp(h.P[i], Pk[i][0], avgConstant);
                h.Phi[i] = AvgFunctions.CalcExp(h.Phi[i], Phik[i][0], avgConstant);
                Uk[i][0] = h.U[i];
                Ik[i][0] = h.I[i];
                Pk[i][0] = h.P[i];
                Phik[i][0] = h.Phi[i];
            }

            // Qfnd is averaged the same way, using its own slot 0.
            h.Qfnd = AvgFunctions.CalcExp(h.Qfnd, Qfndk[0], avgConstant);
            Qfndk[0] = h.Qfnd;
        }

        /// <summary>
        /// Calculate linear Meaning
        /// </summary>
        public void CalcLinAvg(HarmonicData h)
        {
            // Shifts all buffers first, then stores each raw reading from h in the last slot and
            // overwrites h with the window mean, so h holds averages after the call.
            InitLineAvg();
            for (int i = 0; i < Uk.Length; i++)
            {
                Uk[i][avgLength - 1] = h.U[i];
                Ik[i][avgLength - 1] = h.I[i];
                Pk[i][avgLength - 1] = h.P[i];
                Phik[i][avgLength - 1] = h.Phi[i];
                h.U[i] = AvgFunctions.CalcAvg(Uk[i]);
                h.I[i] = AvgFunctions.CalcAvg(Ik[i]);
                h.P[i] = AvgFunctions.CalcAvg(Pk[i]);
                h.Phi[i] = AvgFunctions.CalcAvg(Phik[i]);
            }

            // Qfnd is stored in the window before h.Qfnd is replaced by the window mean, as with
            // the per-order values.
            Qfndk[avgLength - 1] = h.Qfnd;
            h.Qfnd = AvgFunctions.CalcAvg(Qfndk);
        }

        /// <summary>
        /// Same left shift as AvgElementItem.InitLineAvg, applied to every order row and to Qfndk.
        /// </summary>
        public void InitLineAvg()
        {
            for (int i = 0; i < Uk.Length; i++)
            {
                for (int j = 0; j < avgLength - 1; j++)
                {
                    Uk[i][j] = Uk[i][j + 1];
                    Ik[i][j] = Ik[i][j + 1];
                    Pk[i][j] = Pk[i][j + 1];
                    Phik[i][j] = Phik[i][j + 1];
                }
            }

            for (int i = 0; i < avgLength - 1; i++)
            {
                Qfndk[i] = Qfndk[i + 1];
            }
        }
    }
}
