/*
 * Holds the harmonic measurements of one element, one slot per harmonic order, and turns them into
 * a list of tag definitions and a matching stream of values. The constructor sizes every per-order
 * array to the given count and fills it with NaN. It allocates the group, subgroup and "t" arrays
 * only in IEC mode. MakeTags builds the tags for an element, and MakeData writes the current
 * values in the same order, passing index and tagIndex by reference to every helper call. Along
 * the way MakeData derives the root-sum-square totals, the fundamental power factor and angle, and
 * percentages against a reference chosen by the THD mode.
 */
using MelviRix.Data.Core;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Every array property returns the backing array itself, not a copy, so callers fill in
    /// measurements by writing into those arrays. MakeData indexes each array from 0 up to the
    /// constructor's count. Any array assigned through a setter must therefore be at least that
    /// long, and the IEC arrays must stay non-null while IEC mode is on.
    /// </summary>
    public class HarmonicData
    {
        private double ufreq;

        public double UFreq
        {
            get { return ufreq; }
            set { ufreq = value; }
        }

        private double ifreq;

        public double IFreq
        {
            get { return ifreq; }
            set { ifreq = value; }
        }

        /// <summary>
        /// Voltage group value per order. It is allocated and NaN-filled only in IEC mode and is
        /// null otherwise. MakeData exports it as Ug_n and as a percentage of the plain voltage
        /// reference, not the 3s one.
        /// </summary>
        private double[] uGroup;

        public double[] UHarmGroup
        {
            get { return uGroup; }
            set { uGroup = value; }
        }

        /// <summary>
        /// Current group value per order, IEC only. It is exported as Ig_n and as a percentage of
        /// the plain current reference.
        /// </summary>
        private double[] iGroup;

        public double[] IHarmGroup
        {
            get { return iGroup; }
            set { iGroup = value; }
        }

        /// <summary>
        /// Voltage subgroup value per order, IEC only. It is exported as Usg_n and as a percentage
        /// of the plain voltage reference.
        /// </summary>
        private double[] usubGroup;

        public double[] UHarmSubGroup
        {
            get { return usubGroup; }
            set { usubGroup = value; }
        }

        /// <summary>
        /// Current subgroup value per order, IEC only. It is exported as Isg_n and as a percentage
        /// of the plain current reference.
        /// </summary>
        private double[] isubGroup;

        public double[] IHarmSubGroup
        {
            get { return isubGroup; }
            set { isubGroup = value; }
        }

        /// <summary>
        /// Voltage magnitude per order, with index 0 as the fundamental. Index 0 is exported twice,
        /// as U_1 and again as Ufnd. Every entry is squared into the root-sum-square total U_Total.
        /// </summary>
        private double[] u;

        public double[] U
        {
            get { return u; }
            set { u = value; }
        }

        /// <summary>
        /// Current magnitude per order, with index 0 as the fundamental. It follows the same
        /// pattern as U: exported as I_n, with index 0 also as Ifnd, and squared into I_Total.
        /// </summary>
        private double[] i;

        public double[] I
        {
            get { return i; }
            set { i = value; }
        }

        /// <summary>
        /// Voltage phase per order. Only index 0 is exported, as PhiUfnd. In IEC mode that same
        /// entry is also multiplied by five and compared with the current phase at index 4.
        /// </summary>
        private double[] phiU;

        public double[] PhiU
        {
            get { return phiU; }
            set { phiU = value; }
        }

        /// <summary>
        /// Current phase per order. Index 0 is exported as PhiIfnd. In IEC mode with calculation,
        /// index 4 also feeds PhiI5U1, which requires at least five orders.
        /// </summary>
        private double[] phiI;

        public double[] PhiI
        {
            get { return phiI; }
            set { phiI = value; }
        }

        /// <summary>
        /// Phase per order, exported as Phi_n. It carries the combined status, so it is flagged
        /// when either voltage or current is over range.
        /// </summary>
        private double[] phi;

        public double[] Phi
        {
            get { return phi; }
            set { phi = value; }
        }

        /// <summary>
        /// Active power per order. MakeData sums the entries with their signs into ptotal rather
        /// than squaring them. Index 0 is also the numerator of the fundamental power factor.
        /// </summary>
        private double[] p;

        public double[] P
        {
            get { return p; }
            set { p = value; }
        }

        /// <summary>
        /// Like the other per-order arrays, Ur, Ui, Ir and Ii each get one NaN slot per order from
        /// the constructor.
        /// </summary>
        private double[] ur;

        public double[] Ur
        {
            get { return ur; }
            set { ur = value; }
        }

        private double[] ui;

        public double[] Ui
        {
            get { return ui; }
            set { ui = value; }
        }

        private double[] ir;

        public double[] Ir
        {
            get { return ir; }
            set { ir = value; }
        }

        private double[] ii;

        public double[] Ii
        {
            get { return ii; }
            set { ii = value; }
        }

        /// <summary>
        /// Fundamental apparent power, the denominator of PFfnd in MakeData. If it is NaN, PFfnd
        /// and Phifnd come out NaN. If it is zero, PFfnd becomes infinite or NaN and Acos then
        /// yields NaN for the angle.
        /// </summary>
        private double sfnd;

        public double Sfnd
        {
            get { return sfnd; }
            set { sfnd = value; }
        }

        /// <summary>
        /// Fundamental reactive power. MakeData exports it as Qfnd but does not use it when
        /// deriving the fundamental angle.
        /// </summary>
        private double qfnd;

        public double Qfnd
        {
            get { return qfnd; }
            set { qfnd = value; }
        }

        /// <summary>
        /// The THD scalars start as NaN and are exported exactly as stored. MakeData does not
        /// recompute any THD value from the per-order arrays.
        /// </summary>
        private double uThd;

        public double UThd
        {
            get { return uThd; }
            set { uThd = value; }
        }

        private double iThd;

        public double IThd
        {
            get { return iThd; }
            set { iThd = value; }
        }

        /// <summary>
        /// The group and subgroup THD scalars are set to NaN in both modes, but MakeTags and
        /// MakeData include them only in IEC mode.
        /// </summary>
        private double uThdg;

        public double UThdg
        {
            get { return uThdg; }
            set { uThdg = value; }
        }

        private double iThdg;

        public double IThdg
        {
            get { return iThdg; }
            set { iThdg = value; }
        }

        private double uThds;

        public double UThds
        {
            get { return uThds; }
            set { uThds = value; }
        }

        private double iThds;

        public double IThds
        {
            get { return iThds; }
            set { iThds = value; }
        }

        /// <summary>
        /// Exported as IPWHC in IEC mode only. Its tag is bounded by the element's plus and minus
        /// I_Range.
        /// </summary>
        private double iphc;

        public double IPWHC
        {
            get { return iphc; }
            set { iphc = value; }
        }

        /// <summary>
        /// These two variants are likewise exported only in IEC mode, as IPWHCg and IPWHCs, with
        /// the same current bounds.
        /// </summary>
        private double iphcg;

        public double IPWHCg
        {
            get { return iphcg; }
            set { iphcg = value; }
        }

        private double iphcs;

        public double IPWHCs
        {
            get { return iphcs; }
            set { iphcs = value; }
        }

        /// <summary>
        /// Exported as IPOHC in IEC mode only. It directly follows the IPWHC values in both the tag
        /// list and the value stream.
        /// </summary>
        private double iohc;

        public double IPOHC
        {
            get { return iohc; }
            set { iohc = value; }
        }

        /// <summary>
        /// Fixed at construction. It decides whether the IEC arrays exist and whether MakeTags and
        /// MakeData include IEC entries. Neither method takes the mode as a parameter, so both
        /// always agree on it for one instance.
        /// </summary>
        private bool isIecMode;

        /// <summary>
        /// Number of orders, taken from the constructor's times. It is the bound of every per-order
        /// loop in both MakeTags and MakeData.
        /// </summary>
        private int harmonicTimeNum;

        /// <summary>
        /// These public totals are recomputed on each MakeData call with isCalc true. utotal and
        /// itotal are root-sum-squares over all orders, and ptotal is a signed sum. The "t"
        /// variants are filled only in IEC mode; otherwise they keep their default of 0.0. The
        /// non-calculation path leaves all six untouched.
        /// </summary>
        public double utotal;

        public double utotalt;

        public double itotal;

        public double itotalt;

        public double ptotal;

        public double ptotalt;

        /// <summary>
        /// IEC-only current array, exported under It1.5s_n tags. Index 0 is also exported as Ifndt
        /// and is the numerator of Ifndt%. Its root-sum-square becomes itotalt.
        /// </summary>
        private double[] it;

        public double[] It
        {
            get { return it; }
            set { it = value; }
        }

        /// <summary>
        /// IEC-only power array, exported under Pt1.5s_n tags. It is summed with sign into ptotalt,
        /// and index 0 is also exported as Pfndt.
        /// </summary>
        private double[] pt;

        public double[] Pt
        {
            get { return pt; }
            set { pt = value; }
        }

        /// <summary>
        /// IEC-only scalars, exported as IPWHCt and IPOHCt directly after their plain counterparts.
        /// </summary>
        private double iphct;

        public double IPWHCt
        {
            get { return iphct; }
            set { iphct = value; }
        }

        private double iohct;

        public double IPOHCt
        {
            get { return iohct; }
            set { iohct = value; }
        }

        /// <summary>
        /// Exported in both modes under the tag Ithdt, whose long name carries the 1.5s suffix.
        /// Only the constructor gives it a value here, which is NaN.
        /// </summary>
        private double iThdt;

        public double Ithdt
        {
            get { return iThdt; }
            set { iThdt = value; }
        }

        /// <summary>
        /// IEC-only current group and subgroup arrays with the 1.5s suffix in their tag names. As
        /// percentages they divide by the current "t" reference, not the plain one.
        /// </summary>
        private double[] iHarmGt;

        public double[] IHarmGt
        {
            get { return iHarmGt; }
            set { iHarmGt = value; }
        }

        private double[] iHarmSGt;

        public double[] IHarmSGt
        {
            get { return iHarmSGt; }
            set { iHarmSGt = value; }
        }

        private double iThdgt;

        public double Ithdgt
        {
            get { return iThdgt; }
            set { iThdgt = value; }
        }

        private double iThdsgt;

        public double Ithdsgt
        {
            get { return iThdsgt; }
            set { iThdsgt = value; }
        }

        /// <summary>
        /// IEC-only voltage array, exported as Ut3s_n. Its root-sum-square becomes utotalt, which
        /// serves as the 3s percentage reference in Total mode.
        /// </summary>
        private double[] ut3s;

        public double[] Ut3s
        {
            get { return ut3s; }
            set { ut3s = value; }
        }

        /// <summary>
        /// Exported in both modes as Uthdt3s, right after Uthd. The constructor sets it to NaN.
        /// </summary>
        private double uThdt3s;

        public double Uthdt3s
        {
            get { return uThdt3s; }
            set { uThdt3s = value; }
        }

        /// <summary>
        /// IEC-only voltage group and subgroup arrays with the 3s suffix. As percentages they
        /// divide by the voltage "t" reference.
        /// </summary>
        private double[] uHarmGt3s;

        public double[] UHarmGt3s
        {
            get { return uHarmGt3s; }
            set { uHarmGt3s = value; }
        }

        private double[] uHarmSGt3s;

        public double[] UHarmSGt3s
        {
            get { return uHarmSGt3s; }
            set { uHarmSGt3s = value; }
        }

        private double uThdgt3s;

        public double UThdgt3s
        {
            get { return uThdgt3s; }
            set { uThdgt3s = value; }
        }

        private double uThdsgt3s;

        public double UThdsgt3s
        {
            get { return uThdsgt3s; }
            set { uThdsgt3s = value; }
        }

        /// <summary>
        /// Chooses the reference for every percentage value and is cast from the constructor's int.
        /// Only Fundamental, Total and Rated are handled. Any other value leaves all references
        /// NaN, so every percentage MakeData writes comes out NaN.
        /// </summary>
        private HarmonicHdfCalcMode thdFunc;

        private HarmonicHdfCalcMode ThdFunc
        {
            get { return thdFunc; }
            set { thdFunc = value; }
        }

        /// <summary>
        /// RatedU and RatedI are used only in Rated mode, where they serve as the reference for
        /// both the plain and the IEC percentages.
        /// </summary>
        private double RatedU { get; set; }

        private double RatedI { get; set; }

        private double RatedP { get; set; }

        /// <summary>
        /// times sets the length of every per-order array and the loop count of both methods. For
        /// example, times 50 yields fifty NaN slots per array, exported as orders 1 to 50. MakeData
        /// reads index 0 on every path, and index 4 on the IEC calculation path. It therefore needs
        /// at least one order, or at least five for IEC calculation.
        /// </summary>
        public HarmonicData(int times, int thdFuncType, double ratedU, double ratedI, double ratedP, bool isIecMode = false)
        {
            this.thdFunc = ((HarmonicHdfCalcMode)thdFuncType);
            RatedU = ratedU;
            RatedI = ratedI;
            RatedP = ratedP;
            // NaN marks a value not yet written, so anything a caller never fills is exported as
            // NaN rather than as a measured zero.
            this.ufreq = double.NaN;
            this.ifreq = double.NaN;
            this.u = new double[times];
            this.i = new double[times];
            this.harmonicTimeNum = times;
            this.phiU = new double[times];
            this.phiI = new double[times];
            this.phi = new double[times];
            this.ur = new double[times];
            this.ui = new double[times];
            this.ir = new double[times];
            this.ii = new double[times];
            this.p = new double[times];
            this.sfnd = double.NaN;
            this.qfnd = double.NaN;
            this.uThd = double.NaN;
            this.iThd = double.NaN;
            this.uThdg = double.NaN;
            this.iThdg = double.NaN;
            this.uThds = double.NaN;
            this.iThds = double.NaN;
            this.uThdt3s = double.NaN;
            this.uThdgt3s = double.NaN;
            this.uThdsgt3s = double.NaN;
            this.iThdt = double.NaN;
            this.iThdgt = double.NaN;
            this.iThdsgt = double.NaN;
            // Fills the common per-order arrays. new double[] starts them at 0.0, which would
            // otherwise look like a real reading.
            for (int loop = 0; loop < times; loop++)
            {
                this.u[loop] = double.NaN;
                this.i[loop] = double.NaN;
                this.phiU[loop] = double.NaN;
                this.phiI[loop] = double.NaN;
                this.phi[loop] = double.NaN;
                this.ur[loop] = double.NaN;
                this.ui[loop] = double.NaN;
                this.ir[loop] = double.NaN;
                this.ii[loop] = double.NaN;
                this.p[loop] = double.NaN;
            }
            this.isIecMode = isIecMode;
            // Outside IEC mode these arrays stay null. That is why every access to them in
            // MakeData sits under an isIecMode check.
            if (isIecMode)
            {
                this.uGroup = new double[times];
                this.iGroup = new double[times];
                this.usubGroup = new double[times];
                this.isubGroup = new double[times];
                this.iphc = double.NaN;
                this.iohc = double.NaN;
                this.iphcg = double.NaN;
                this.iphcs = double.NaN;
                this.it = new double[times];
                this.iHarmGt = new double[times];
                this.iHarmSGt = new double[times];
                this.iphct = double.NaN;
                this.iohct = double.NaN;
                this.ut3s = new double[times];
                this.pt = new double[times];
                this.uHarmGt3s = new double[times];
                this.uHarmSGt3s = new double[times];
                // The IEC arrays get the same NaN fill as the common arrays, for the same reason.
                for (int loop = 0; loop < times; loop++)
                {
                    this.uGroup[loop] = double.NaN;
                    this.iGroup[loop] = double.NaN;
                    this.usubGroup[loop] = double.NaN;
                    this.isubGroup[loop] = double.NaN;
                    this.it[loop] = double.NaN;
                    this.iHarmGt[loop] = double.NaN;
                    this.iHarmSGt[loop] = double.NaN;
                    this.ut3s[loop] = double.NaN;
                    this.pt[loop] = double.NaN;
                    this.uHarmGt3s[loop] = double.NaN;
                    this.uHarmSGt3s[loop] = double.NaN;
                }
            }
        }

        public List<TagInfo> MakeTags(bool isCalc, int elementNo, Element element, ref int tagIndex)
        {
            List<TagInfo> tags = new List<TagInfo>();
            if (isCalc)
            {
                // THD tags are bounded 0 to 100 percent. Their order here, plain then "t" for U
                // then I, is the order in which MakeData writes the THD values.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthd", elementNo), string.Format("H_E{0}:Uthd", elementNo), "%", 5, 0.0, 100.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdt", elementNo), string.Format("H_E{0}:Uthdt3s", elementNo), "%", 5, 0.0, 100.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithd", elementNo), string.Format("H_E{0}:Ithd", elementNo), "%", 5, 0.0, 100.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdt", elementNo), string.Format("H_E{0}:Ithdt1.5s", elementNo), "%", 5, 0.0, 100.0, false));
                if (isIecMode)
                {
                    // The IEC THD tags alternate between the plain and "t" forms, group first then
                    // subgroup. MakeData writes the matching fields in exactly this sequence.
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdg", elementNo), string.Format("H_E{0}:Uthdg", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdgt", elementNo), string.Format("H_E{0}:Uthdgt3s", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdg", elementNo), string.Format("H_E{0}:Ithdg", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdgt", elementNo), string.Format("H_E{0}:Ithdgt1.5s", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthds", elementNo), string.Format("H_E{0}:Uthds", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdst", elementNo), string.Format("H_E{0}:Uthdst3s", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithds", elementNo), string.Format("H_E{0}:Ithds", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdst", elementNo), string.Format("H_E{0}:Ithdst1.5s", elementNo), "%", 5, 0.0, 100.0, false));
                    // The harmonic current sums use the element's plus and minus I_Range as
                    // bounds. Each plain value is followed by its "t" variant, except that g and s
                    // have no "t" form.
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:IPWHC", elementNo), string.Format("H_E{0}:IPWHC", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:IPWHCt", elementNo), string.Format("H_E{0}:IPWHCt1.5s", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:IPWHCg", elementNo), string.Format("H_E{0}:IPWHCg", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:IPWHCs", elementNo), string.Format("H_E{0}:IPWHCs", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:IPOHC", elementNo), string.Format("H_E{0}:IPOHC", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:IPOHCt", elementNo), string.Format("H_E{0}:IPOHCt1.5s", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                }
                for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:U_{1}", elementNo, loop + 1), string.Format("H_E{0}:U_{1}", elementNo, loop + 1), "V", 6, -element.U_Range, element.U_Range, false));
                }
                for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:I_{1}", elementNo, loop + 1), string.Format("H_E{0}:I_{1}", elementNo, loop + 1), "A", 6, -element.I_Range, element.I_Range, false));
                }
                // Only the fundamental phases get their own tags here. The per-order phase follows
                // as Phi_n and the per-order power as P_n, bounded by plus and minus P_Range.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PhiUfnd", elementNo), string.Format("H_E{0}:PhiUfnd", elementNo), "°", 6, -180.0, 180.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PhiIfnd", elementNo), string.Format("H_E{0}:PhiIfnd", elementNo), "°", 6, -180.0, 180.0, false));
                for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Phi_{1}", elementNo, loop + 1), string.Format("H_E{0}:Phi_{1}", elementNo, loop + 1), "°", 6, -180.0, 180.0, false));
                }
                for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:P_{1}", elementNo, loop + 1), string.Format("H_E{0}:P_{1}", elementNo, loop + 1), "W", 6, -element.P_Range, element.P_Range, false));
                }
                // The IEC per-order blocks go in this sequence: voltage group, its 3s form,
                // current group, its 1.5s form, then the same for subgroups. After those come
                // Ut3s, It1.5s and Pt1.5s. MakeData's IEC loops follow the same sequence.
                if (isIecMode)
                {
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ug_{1}", elementNo, loop + 1), string.Format("H_E{0}:Ug_{1}", elementNo, loop + 1), "V", 6, -element.U_Range, element.U_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ugt_{1}", elementNo, loop + 1), string.Format("H_E{0}:Ugt3s_{1}", elementNo, loop + 1), "V", 6, -element.U_Range, element.U_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ig_{1}", elementNo, loop + 1), string.Format("H_E{0}:Ig_{1}", elementNo, loop + 1), "A", 6, -element.I_Range, element.I_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Igt_{1}", elementNo, loop + 1), string.Format("H_E{0}:Igt1.5s_{1}", elementNo, loop + 1), "A", 6, -element.I_Range, element.I_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Usg_{1}", elementNo, loop + 1), string.Format("H_E{0}:Usg_{1}", elementNo, loop + 1), "V", 6, -element.U_Range, element.U_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Usgt_{1}", elementNo, loop + 1), string.Format("H_E{0}:Usgt3s_{1}", elementNo, loop + 1), "V", 6, -element.U_Range, element.U_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Isg_{1}", elementNo, loop + 1), string.Format("H_E{0}:Isg_{1}", elementNo, loop + 1), "A", 6, -element.I_Range, element.I_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Isgt_{1}", elementNo, loop + 1), string.Format("H_E{0}:Isgt1.5s_{1}", elementNo, loop + 1), "A", 6, -element.I_Range, element.I_Range, false));
                    }
                    // For these three arrays the short and long names are identical apart from the
                    // H versus H_E prefix, and both carry the time suffix.
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ut3s_{1}", elementNo,loop+1), string.Format("H_E{0}:Ut3s_{1}", elementNo,loop+1), "V", 6, -element.U_Range, element.U_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:It1.5s_{1}", elementNo, loop+1), string.Format("H_E{0}:It1.5s_{1}", elementNo, loop+1), "A", 6, -element.I_Range, element.I_Range, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Pt1.5s_{1}", elementNo, loop+1), string.Format("H_E{0}:Pt1.5s_{1}", elementNo, loop+1), "W", 6, -element.P_Range, element.P_Range, false));
                    }
                }
                // Fundamental magnitudes and power repeat the values at index 0 that were already
                // tagged as U_1, I_1 and P_1.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufnd", elementNo), string.Format("H_E{0}:Ufnd", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifnd", elementNo), string.Format("H_E{0}:Ifnd", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Pfnd", elementNo), string.Format("H_E{0}:Pfnd", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufndt", elementNo), string.Format("H_E{0}:Ufndt3s", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifndt", elementNo), string.Format("H_E{0}:Ifndt1.5s", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Pfndt", elementNo), string.Format("H_E{0}:Pfndt1.5s", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                }
                // Sfnd and Qfnd share the power range, PFfnd is bounded by plus and minus 1, and
                // Phifnd by plus and minus 180 degrees.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Sfnd", elementNo), string.Format("H_E{0}:Sfnd", elementNo), "VA", 6, -element.P_Range, element.P_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Qfnd", elementNo), string.Format("H_E{0}:Qfnd", elementNo), "var", 6, -element.P_Range, element.P_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PFfnd", elementNo), string.Format("H_E{0}:PFfnd", elementNo), "", 6, -1.0, 1.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Phifnd", elementNo), string.Format("H_E{0}:Phifnd", elementNo), "°", 6, -180.0, 180.0, false));
                // The three totals that MakeData computes on every calculated call. In IEC mode
                // the three "t" totals follow.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:U_Total", elementNo), string.Format("H_E{0}:U_Total", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:I_Total", elementNo), string.Format("H_E{0}:I_Total", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:P_Total", elementNo), string.Format("H_E{0}:P_Total", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ut3s_T", elementNo), string.Format("H_E{0}:Ut3s_Total", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:It1.5s_T", elementNo), string.Format("H_E{0}:It1.5s_Total", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Pt1.5s_T", elementNo), string.Format("H_E{0}:Pt1.5s_Total", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                }
                // The percentage tags are bounded 0 to 100. The fundamental ones come first, then
                // U_n% and I_n% per order.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufnd%", elementNo), string.Format("H_E{0}:Ufnd%", elementNo), "%", 5, 0.0, 100.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifnd%", elementNo), string.Format("H_E{0}:Ifnd%", elementNo), "%", 5, 0.0, 100.0, false));
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufndt%", elementNo), string.Format("H_E{0}:Ufndt3s%", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifndt%", elementNo), string.Format("H_E{0}:Ifndt1.5s%", elementNo), "%", 5, 0.0, 100.0, false));
                }
                for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:U_{1}%", elementNo, loop + 1), string.Format("H_E{0}:U_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                }
                for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:I_{1}%", elementNo, loop + 1), string.Format("H_E{0}:I_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                }
                if (isIecMode)
                {
                    // The IEC percentage blocks begin with the Ut3s and It1.5s arrays, unlike the
                    // value blocks above, where those come last. MakeData's percentage loops keep
                    // this changed order.
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ut3s_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Ut3s_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:It1.5s_{1}%", elementNo, loop + 1), string.Format("H_E{0}:It1.5s_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ug_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Ug_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ugt_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Ugt3s_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ig_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Ig_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Igt_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Igt1.5s_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Usg_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Usg_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Usgt_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Usgt3s_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Isg_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Isg_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    for (int loop = 0; (loop < this.harmonicTimeNum) && (U != null && loop < U.Length && I != null && loop < I.Length); loop++)
                    {
                        tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Isgt_{1}%", elementNo, loop + 1), string.Format("H_E{0}:Isgt1.5s_{1}%", elementNo, loop + 1), "%", 4, 0.0, 100.0, false));
                    }
                    // PhiI5U1 is the final tag of the calculated IEC list, matching the last value
                    // MakeData writes on that path.
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PhiI5U1", elementNo), string.Format("H_E{0}:PhiI5U1", elementNo), "°", 6, -180.0, 180.0, false));
                }
            }
            else
            {
                // Without calculation only the fundamental phases and magnitudes are listed. This
                // matches the short tail of MakeData.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PhiUfnd", elementNo), string.Format("H_E{0}:PhiUfnd", elementNo), "°", 6, -180.0, 180.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PhiIfnd", elementNo), string.Format("H_E{0}:PhiIfnd", elementNo), "°", 6, -180.0, 180.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufnd", elementNo), string.Format("H_E{0}:Ufnd", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifnd", elementNo), string.Format("H_E{0}:Ifnd", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufndt", elementNo), string.Format("H_E{0}:Ufndt3s", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifndt", elementNo), string.Format("H_E{0}:Ifndt1.5s", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                }
            }
            return tags;
        }

        /// <summary>
        /// Writes the element's current values into buffer through TagDataHelper.MakeDataBuffer. It
        /// makes one call per tag that MakeTags returns for the same isCalc, in the same order,
        /// with index and tagIndex passed by reference each time. Besides the stored values, it
        /// computes totals, power factor, angle and percentages on the fly. The sequence mirrors
        /// MakeTags entry for entry, so both must change together.
        /// </summary>
        public void MakeData(IDataProvider provider, bool isCalc, bool isUOverRange, bool isIOverRange, byte[] buffer, ref int index, ref int tagIndex)
        {
            // Voltage values carry statusU and current values carry statusI. Values that combine
            // both, namely phases, powers, power factor and angle, carry statusWS. For example,
            // with isUOverRange true and isIOverRange false, voltage and power values are marked
            // ElementOver while current values stay Normal.
            DataStatus statusU = DataStatus.Normal;
            DataStatus statusI = DataStatus.Normal;
            DataStatus statusWS = DataStatus.Normal;
            if (isUOverRange)
            {
                statusU = DataStatus.ElementOver;
                statusWS = DataStatus.ElementOver;
            }
            if (isIOverRange)
            {
                statusI = DataStatus.ElementOver;
                statusWS = DataStatus.ElementOver;
            }
            if (isCalc)
            {
                // The THD scalars are exported exactly as stored. Nothing in this method derives
                // them.
                TagDataHelper.MakeDataBuffer(provider, this.uThd, buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.uThdt3s, buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.iThd, buffer, ref index, ref tagIndex, statusI);
                TagDataHelper.MakeDataBuffer(provider, this.iThdt, buffer, ref index, ref tagIndex, statusI);
                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.uThdg, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.uThdgt3s, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.iThdg, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iThdgt, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.uThds, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.uThdsgt3s, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.iThds, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iThdsgt, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iphc, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iphct, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iphcg, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iphcs, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iohc, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iohct, buffer, ref index, ref tagIndex, statusI);
                }
                // Reset first because utotal is a field that still holds the previous call's
                // result. For example, u = {3, 4} sums 9 + 16 = 25, and the square root gives 5. A
                // single NaN order makes the total NaN.
                utotal = 0.0;
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.u[loop], buffer, ref index, ref tagIndex, statusU);
                    utotal += this.u[loop] * this.u[loop];
                }
                utotal = System.Math.Sqrt(utotal);
                // Same root-sum-square for current. For example, i = {0.6, 0.8} sums 0.36 + 0.64 =
                // 1, giving 1.
                itotal = 0.0;
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.i[loop], buffer, ref index, ref tagIndex, statusI);
                    itotal += this.i[loop] * this.i[loop];
                }
                itotal = System.Math.Sqrt(itotal);
                // Only the fundamental phases are exported here, between the I_n block and the
                // Phi_n block, as in MakeTags.
                TagDataHelper.MakeDataBuffer(provider, this.phiU[0], buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.phiI[0], buffer, ref index, ref tagIndex, statusI);
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.phi[loop], buffer, ref index, ref tagIndex, statusWS);
                }
                // Power is summed with its sign rather than squared. For example, p = {100, -5, 2}
                // gives 97.
                ptotal = 0.0;
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.p[loop], buffer, ref index, ref tagIndex, statusWS);
                    ptotal += p[loop];
                }
                if (isIecMode)
                {
                    // The IEC arrays are read by index with no null or length check. This relies
                    // on the constructor having allocated them when isIecMode was set.
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.uGroup[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.uHarmGt3s[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.iGroup[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.iHarmGt[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.usubGroup[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.uHarmSGt3s[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.isubGroup[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.iHarmSGt[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    // The root-sum-square over the 3s voltage array, computed the same way as
                    // utotal. It is needed later as the 3s reference in Total mode.
                    utotalt = 0.0;
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.ut3s[loop], buffer, ref index, ref tagIndex, statusU);
                        utotalt += this.ut3s[loop] * this.ut3s[loop];
                    }
                    utotalt = System.Math.Sqrt(utotalt);
                    itotalt = 0.0;
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.it[loop], buffer, ref index, ref tagIndex, statusI);
                        itotalt += this.it[loop] * this.it[loop];
                    }
                    itotalt = System.Math.Sqrt(itotalt);
                    // A signed sum over the pt array, like ptotal.
                    ptotalt = 0.0;
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.pt[loop], buffer, ref index, ref tagIndex, statusWS);
                        ptotalt += this.pt[loop];
                    }
                }
                // The fundamentals are written again after the per-order blocks, under the Ufnd,
                // Ifnd and Pfnd tags.
                TagDataHelper.MakeDataBuffer(provider, this.u[0], buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.i[0], buffer, ref index, ref tagIndex, statusI);
                TagDataHelper.MakeDataBuffer(provider, this.p[0], buffer, ref index, ref tagIndex, statusWS);
                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.ut3s[0], buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.it[0], buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.pt[0], buffer, ref index, ref tagIndex, statusWS);
                }
                // Power factor is fundamental active power over fundamental apparent power. For
                // example, p[0] = 80 and sfnd = 100 give 0.8, and Acos turns that into about 36.87
                // degrees. A ratio beyond plus or minus 1 makes Acos return NaN.
                double pf = this.p[0] / this.sfnd;
                // Math.Acos returns radians from 0 to pi, so the converted angle lies between 0
                // and 180 degrees.
                double phi = System.Math.Acos(pf) * 180.0 / System.Math.PI;
                if (phi > 180.0)
                {
                    phi -= 360.0;
                }
                if (phi < -180.0)
                {
                    phi += 360.0;
                }
                // These four values share statusWS because each depends on both voltage and
                // current.
                TagDataHelper.MakeDataBuffer(provider, this.sfnd, buffer, ref index, ref tagIndex, statusWS);
                TagDataHelper.MakeDataBuffer(provider, this.qfnd, buffer, ref index, ref tagIndex, statusWS);
                TagDataHelper.MakeDataBuffer(provider, pf, buffer, ref index, ref tagIndex, statusWS);
                TagDataHelper.MakeDataBuffer(provider, phi, buffer, ref index, ref tagIndex, statusWS);


                // The totals computed above are written here, after the fundamental block, as the
                // order of MakeTags requires.
                TagDataHelper.MakeDataBuffer(provider, utotal, buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, itotal, buffer, ref index, ref tagIndex, statusI);
                TagDataHelper.MakeDataBuffer(provider, ptotal, buffer, ref index, ref tagIndex, statusWS);
                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, utotalt, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, itotalt, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, ptotalt, buffer, ref index, ref tagIndex, statusWS);
                }
                // The references start as NaN. Any mode not matched below therefore yields NaN
                // percentages instead of dividing by a stale value.
                double uRef = double.NaN;
                double iRef = double.NaN;
                double uRefT3s = double.NaN;
                double iRefT3s = double.NaN;
                if (this.ThdFunc == HarmonicHdfCalcMode.Fundamental)
                {
                    // In Fundamental mode each order is a percentage of the first order. For
                    // example, u[0] = 230 and u[2] = 6.9 give U_3% = 3.
                    uRef = this.u[0];
                    iRef = this.i[0];
                    if (isIecMode)
                    {
                        uRefT3s = this.ut3s[0];
                        iRefT3s = this.it[0];
                    }
                }
                else if (this.ThdFunc == HarmonicHdfCalcMode.Total)
                {
                    // In Total mode the reference is the root-sum-square computed earlier in this
                    // same call, which is why the totals are built before the percentages. For
                    // example, u = {3, 4} gives utotal 5, so U_1% is 60.
                    uRef = utotal;
                    iRef = itotal;
                    if (isIecMode)
                    {
                        uRefT3s = utotalt;
                        iRefT3s = itotalt;
                    }
                }else if (this.ThdFunc == HarmonicHdfCalcMode.Rated)
                {
                    // In Rated mode the fixed ratings serve for both the plain and the 3s/1.5s
                    // percentages.
                    uRef = this.RatedU;
                    iRef = this.RatedI;
                    if (isIecMode)
                    {
                        uRefT3s = this.RatedU;
                        iRefT3s = this.RatedI;
                    }
                }

                // Fundamental percentages. In Fundamental mode they equal 100 whenever u[0] or
                // i[0] is finite and nonzero. A zero reference gives infinity or NaN.
                TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.u[0]) / uRef), buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.i[0]) / iRef), buffer, ref index, ref tagIndex, statusI);

                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.ut3s[0]) / uRefT3s), buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.it[0]) / iRefT3s), buffer, ref index, ref tagIndex, statusI);
                }
                // Per-order percentages reuse the same references. U_1% therefore repeats Ufnd%,
                // because both divide u[0] by uRef.
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.u[loop]) / uRef), buffer, ref index, ref tagIndex, statusU);
                }
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.i[loop]) / iRef), buffer, ref index, ref tagIndex, statusI);
                }
                if (isIecMode)
                {
                    // In IEC mode the 3s/1.5s arrays and their group and subgroup forms divide by
                    // the "t" references. The plain group and subgroup arrays divide by the plain
                    // references.
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.ut3s[loop]) / uRefT3s), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.it[loop]) / iRefT3s), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.uGroup[loop]) / uRef), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.uHarmGt3s[loop]) / uRefT3s), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.iGroup[loop]) / iRef), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.iHarmGt[loop]) / iRefT3s), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.usubGroup[loop]) / uRef), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.uHarmSGt3s[loop]) / uRefT3s), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.isubGroup[loop]) / iRef), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.iHarmSGt[loop]) / iRefT3s), buffer, ref index, ref tagIndex, statusI);
                    }
                    // Compares the current phase at index 4 with five times the fundamental
                    // voltage phase, reduced with C#'s %, which keeps the sign. For example,
                    // phiU[0] = 100 gives 500 % 360 = 140, while -100 gives -140. This value
                    // always carries Normal status regardless of the over-range flags.
                    TagDataHelper.MakeDataBuffer(provider, PowerAnalyzer.CalcPhase(this.phiI[4], (this.phiU[0] * 5.0) % 360.0), buffer, ref index, ref tagIndex, DataStatus.Normal);
                    return;
                }
                return;
            }
            // Without calculation only the fundamental phases and magnitudes are written. No
            // totals or percentages are computed, so the public total fields keep their earlier
            // values.
            TagDataHelper.MakeDataBuffer(provider, this.phiU[0], buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, this.phiI[0], buffer, ref index, ref tagIndex, statusI);
            TagDataHelper.MakeDataBuffer(provider, this.u[0], buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, this.i[0], buffer, ref index, ref tagIndex, statusI);
            if (isIecMode)
            {
                // In IEC mode the fundamental 3s voltage and 1.5s current follow, completing the
                // six values that MakeTags lists for this path.
                TagDataHelper.MakeDataBuffer(provider, this.ut3s[0], buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.it[0], buffer, ref index, ref tagIndex, statusI);
                return;
            }
        }
    }
}
