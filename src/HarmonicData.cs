using MelviRix.Data.Core;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    using System;
    using System.Collections.Generic;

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

        private double[] uGroup;

        public double[] UHarmGroup
        {
            get { return uGroup; }
            set { uGroup = value; }
        }

        private double[] iGroup;

        public double[] IHarmGroup
        {
            get { return iGroup; }
            set { iGroup = value; }
        }

        private double[] usubGroup;

        public double[] UHarmSubGroup
        {
            get { return usubGroup; }
            set { usubGroup = value; }
        }

        private double[] isubGroup;

        public double[] IHarmSubGroup
        {
            get { return isubGroup; }
            set { isubGroup = value; }
        }

        private double[] u;

        public double[] U
        {
            get { return u; }
            set { u = value; }
        }

        private double[] i;

        public double[] I
        {
            get { return i; }
            set { i = value; }
        }

        private double[] phiU;

        public double[] PhiU
        {
            get { return phiU; }
            set { phiU = value; }
        }

        private double[] phiI;

        public double[] PhiI
        {
            get { return phiI; }
            set { phiI = value; }
        }

        private double[] phi;

        public double[] Phi
        {
            get { return phi; }
            set { phi = value; }
        }

        private double[] p;

        public double[] P
        {
            get { return p; }
            set { p = value; }
        }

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

        private double sfnd;

        public double Sfnd
        {
            get { return sfnd; }
            set { sfnd = value; }
        }

        private double qfnd;

        public double Qfnd
        {
            get { return qfnd; }
            set { qfnd = value; }
        }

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

        private double iphc;

        public double IPWHC
        {
            get { return iphc; }
            set { iphc = value; }
        }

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

        private double iohc;

        public double IPOHC
        {
            get { return iohc; }
            set { iohc = value; }
        }

        private bool isIecMode;

        private int harmonicTimeNum;

        public double utotal;

        public double utotalt;

        public double itotal;

        public double itotalt;

        public double ptotal;

        public double ptotalt;

        private double[] calcit;

        public double[] It
        {
            get { return calcit; }
            set { calcit = value; }
        }

        private double[] calcpt;

        public double[] Pt
        {
            get { return calcpt; }
            set { calcpt = value; }
        }

        private double calcphct;

        public double IPWHCt
        {
            get { return calcphct; }
            set { calcphct = value; }
        }

        private double calciohct;

        public double IPOHCt
        {
            get { return calciohct; }
            set { calciohct = value; }
        }

        private double calcit3s;

        public double Ithdt
        {
            get { return calcit3s; }
            set { calcit3s = value; }
        }

        private double[] calcIth3Sg;

        public double[] IHarmGt
        {
            get { return calcIth3Sg; }
            set { calcIth3Sg = value; }
        }

        private double[] calcIth3Ssg;

        public double[] IHarmSGt
        {
            get { return calcIth3Ssg; }
            set { calcIth3Ssg = value; }
        }

        private double calcit3sg;

        public double Ithdgt
        {
            get { return calcit3sg; }
            set { calcit3sg = value; }
        }

        private double calcit3ssg;

        public double Ithdsgt
        {
            get { return calcit3ssg; }
            set { calcit3ssg = value; }
        }

        private double[] calcu3s;

        public double[] Ut3s
        {
            get { return calcu3s; }
            set { calcu3s = value; }
        }

        private double calcut3s;

        public double Uthdt3s
        {
            get { return calcut3s; }
            set { calcut3s = value; }
        }

        private double[] calcUth3Sg;

        public double[] UHarmGt3s
        {
            get { return calcUth3Sg; }
            set { calcUth3Sg = value; }
        }

        private double[] calcUth3Ssg;

        public double[] UHarmSGt3s
        {
            get { return calcUth3Ssg; }
            set { calcUth3Ssg = value; }
        }

        private double calcut3sg;

        public double UThdgt3s
        {
            get { return calcut3sg; }
            set { calcut3sg = value; }
        }

        private double calcut3ssg;

        public double UThdsgt3s
        {
            get { return calcut3ssg; }
            set { calcut3ssg = value; }
        }

        private HarmonicHdfCalcMode thdFunc;

        private HarmonicHdfCalcMode ThdFunc
        {
            get { return thdFunc; }
            set { thdFunc = value; }
        }

        private double RatedU { get; set; }

        private double RatedI { get; set; }

        private double RatedP { get; set; }

        public HarmonicData(int times, int thdFuncType, double ratedU, double ratedI, double ratedP, bool isIecMode = false)
        {
            this.thdFunc = ((HarmonicHdfCalcMode)thdFuncType);
            RatedU = ratedU;
            RatedI = ratedI;
            RatedP = ratedP;
            this.ufreq = 0f / 0f;
            this.ifreq = 0f / 0f;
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
            this.sfnd = 0f / 0f;
            this.qfnd = 0f / 0f;
            this.uThd = 0f / 0f;
            this.iThd = 0f / 0f;
            this.uThdg = 0f / 0f;
            this.iThdg = 0f / 0f;
            this.uThds = 0f / 0f;
            this.iThds = 0f / 0f;
            this.calcut3s = 0f / 0f;
            this.calcut3sg = 0f / 0f;
            this.calcut3ssg = 0f / 0f;
            this.calcit3s = 0f / 0f;
            this.calcit3sg = 0f / 0f;
            this.calcit3ssg = 0f / 0f;
            for (int loop = 0; loop < times; loop++)
            {
                this.u[loop] = 0f / 0f;
                this.i[loop] = 0f / 0f;
                this.phiU[loop] = 0f / 0f;
                this.phiI[loop] = 0f / 0f;
                this.phi[loop] = 0f / 0f;
                this.ur[loop] = 0f / 0f;
                this.ui[loop] = 0f / 0f;
                this.ir[loop] = 0f / 0f;
                this.ii[loop] = 0f / 0f;
                this.p[loop] = 0f / 0f;
            }
            this.isIecMode = isIecMode;
            if (isIecMode)
            {
                this.uGroup = new double[times];
                this.iGroup = new double[times];
                this.usubGroup = new double[times];
                this.isubGroup = new double[times];
                this.iphc = 0f / 0f;
                this.iohc = 0f / 0f;
                this.iphcg = 0f / 0f;
                this.iphcs = 0f / 0f;
                this.calcit = new double[times];
                this.calcIth3Sg = new double[times];
                this.calcIth3Ssg = new double[times];
                this.calcphct = 0f / 0f;
                this.calciohct = 0f / 0f;
                this.calcu3s = new double[times];
                this.calcpt = new double[times];
                this.calcUth3Sg = new double[times];
                this.calcUth3Ssg = new double[times];
                for (int loop = 0; loop < times; loop++)
                {
                    this.uGroup[loop] = 0f / 0f;
                    this.iGroup[loop] = 0f / 0f;
                    this.usubGroup[loop] = 0f / 0f;
                    this.isubGroup[loop] = 0f / 0f;
                    this.calcit[loop] = 0f / 0f;
                    this.calcIth3Sg[loop] = 0f / 0f;
                    this.calcIth3Ssg[loop] = 0f / 0f;
                    this.calcu3s[loop] = 0f / 0f;
                    this.calcpt[loop] = 0f / 0f;
                    this.calcUth3Sg[loop] = 0f / 0f;
                    this.calcUth3Ssg[loop] = 0f / 0f;
                }
            }
        }

        public List<TagInfo> MakeTags(bool isCalc, int elementNo, Element element, ref int tagIndex)
        {
            List<TagInfo> tags = new List<TagInfo>();
            if (isCalc)
            {
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthd", elementNo), string.Format("H_E{0}:Uthd", elementNo), "%", 5, 0.0, 100.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdt", elementNo), string.Format("H_E{0}:Uthdt3s", elementNo), "%", 5, 0.0, 100.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithd", elementNo), string.Format("H_E{0}:Ithd", elementNo), "%", 5, 0.0, 100.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdt", elementNo), string.Format("H_E{0}:Ithdt1.5s", elementNo), "%", 5, 0.0, 100.0, false));
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdg", elementNo), string.Format("H_E{0}:Uthdg", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdgt", elementNo), string.Format("H_E{0}:Uthdgt3s", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdg", elementNo), string.Format("H_E{0}:Ithdg", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdgt", elementNo), string.Format("H_E{0}:Ithdgt1.5s", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthds", elementNo), string.Format("H_E{0}:Uthds", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Uthdst", elementNo), string.Format("H_E{0}:Uthdst3s", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithds", elementNo), string.Format("H_E{0}:Ithds", elementNo), "%", 5, 0.0, 100.0, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ithdst", elementNo), string.Format("H_E{0}:Ithdst1.5s", elementNo), "%", 5, 0.0, 100.0, false));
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
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufnd", elementNo), string.Format("H_E{0}:Ufnd", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifnd", elementNo), string.Format("H_E{0}:Ifnd", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Pfnd", elementNo), string.Format("H_E{0}:Pfnd", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ufndt", elementNo), string.Format("H_E{0}:Ufndt3s", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ifndt", elementNo), string.Format("H_E{0}:Ifndt1.5s", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Pfndt", elementNo), string.Format("H_E{0}:Pfndt1.5s", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                }
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Sfnd", elementNo), string.Format("H_E{0}:Sfnd", elementNo), "VA", 6, -element.P_Range, element.P_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Qfnd", elementNo), string.Format("H_E{0}:Qfnd", elementNo), "var", 6, -element.P_Range, element.P_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PFfnd", elementNo), string.Format("H_E{0}:PFfnd", elementNo), "", 6, -1.0, 1.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Phifnd", elementNo), string.Format("H_E{0}:Phifnd", elementNo), "°", 6, -180.0, 180.0, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:U_Total", elementNo), string.Format("H_E{0}:U_Total", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:I_Total", elementNo), string.Format("H_E{0}:I_Total", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:P_Total", elementNo), string.Format("H_E{0}:P_Total", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Ut3s_T", elementNo), string.Format("H_E{0}:Ut3s_Total", elementNo), "V", 6, -element.U_Range, element.U_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:It1.5s_T", elementNo), string.Format("H_E{0}:It1.5s_Total", elementNo), "A", 6, -element.I_Range, element.I_Range, false));
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:Pt1.5s_T", elementNo), string.Format("H_E{0}:Pt1.5s_Total", elementNo), "W", 6, -element.P_Range, element.P_Range, false));
                }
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
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("H{0}:PhiI5U1", elementNo), string.Format("H_E{0}:PhiI5U1", elementNo), "°", 6, -180.0, 180.0, false));
                }
            }
            else
            {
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

        public void MakeData(IDataProvider provider, bool isCalc, bool isUOverRange, bool isIOverRange, byte[] buffer, ref int index, ref int tagIndex)
        {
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
                TagDataHelper.MakeDataBuffer(provider, this.uThd, buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.calcut3s, buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.iThd, buffer, ref index, ref tagIndex, statusI);
                TagDataHelper.MakeDataBuffer(provider, this.calcit3s, buffer, ref index, ref tagIndex, statusI);
                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.uThdg, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.calcut3sg, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.iThdg, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.calcit3sg, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.uThds, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.calcut3ssg, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.iThds, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.calcit3ssg, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iphc, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.calcphct, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iphcg, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iphcs, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.iohc, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.calciohct, buffer, ref index, ref tagIndex, statusI);
                }
                utotal = 0.0;
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.u[loop], buffer, ref index, ref tagIndex, statusU);
                    utotal += this.u[loop] * this.u[loop];
                }
                utotal = System.Math.Sqrt(utotal);
                itotal = 0.0;
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.i[loop], buffer, ref index, ref tagIndex, statusI);
                    itotal += this.i[loop] * this.i[loop];
                }
                itotal = System.Math.Sqrt(itotal);
                TagDataHelper.MakeDataBuffer(provider, this.phiU[0], buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.phiI[0], buffer, ref index, ref tagIndex, statusI);
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.phi[loop], buffer, ref index, ref tagIndex, statusWS);
                }
                ptotal = 0.0;
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.p[loop], buffer, ref index, ref tagIndex, statusWS);
                    ptotal += p[loop];
                }
                if (isIecMode)
                {
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.uGroup[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.calcUth3Sg[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.iGroup[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.calcIth3Sg[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.usubGroup[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.calcUth3Ssg[loop], buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.isubGroup[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.calcIth3Ssg[loop], buffer, ref index, ref tagIndex, statusI);
                    }
                    utotalt = 0.0;
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.calcu3s[loop], buffer, ref index, ref tagIndex, statusU);
                        utotalt += this.calcu3s[loop] * this.calcu3s[loop];
                    }
                    utotalt = System.Math.Sqrt(utotalt);
                    itotalt = 0.0;
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.calcit[loop], buffer, ref index, ref tagIndex, statusI);
                        itotalt += this.calcit[loop] * this.calcit[loop];
                    }
                    itotalt = System.Math.Sqrt(itotalt);
                    ptotalt = 0.0;
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.calcpt[loop], buffer, ref index, ref tagIndex, statusWS);
                        ptotalt += this.calcpt[loop];
                    }
                }
                TagDataHelper.MakeDataBuffer(provider, this.u[0], buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.i[0], buffer, ref index, ref tagIndex, statusI);
                TagDataHelper.MakeDataBuffer(provider, this.p[0], buffer, ref index, ref tagIndex, statusWS);
                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.calcu3s[0], buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, this.calcit[0], buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, this.calcpt[0], buffer, ref index, ref tagIndex, statusWS);
                }
                double pf = this.p[0] / this.sfnd;
                double phi = System.Math.Acos(pf) * 180.0 / 3.1415926535897931;
                if (phi > 180.0)
                {
                    phi -= 360.0;
                }
                if (phi < -180.0)
                {
                    phi += 360.0;
                }
                TagDataHelper.MakeDataBuffer(provider, this.sfnd, buffer, ref index, ref tagIndex, statusWS);
                TagDataHelper.MakeDataBuffer(provider, this.qfnd, buffer, ref index, ref tagIndex, statusWS);
                TagDataHelper.MakeDataBuffer(provider, pf, buffer, ref index, ref tagIndex, statusWS);
                TagDataHelper.MakeDataBuffer(provider, phi, buffer, ref index, ref tagIndex, statusWS);


                TagDataHelper.MakeDataBuffer(provider, utotal, buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, itotal, buffer, ref index, ref tagIndex, statusI);
                TagDataHelper.MakeDataBuffer(provider, ptotal, buffer, ref index, ref tagIndex, statusWS);
                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, utotalt, buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, itotalt, buffer, ref index, ref tagIndex, statusI);
                    TagDataHelper.MakeDataBuffer(provider, ptotalt, buffer, ref index, ref tagIndex, statusWS);
                }
                double undu = double.NaN;
                double undi = double.NaN;
                double undut3s = double.NaN;
                double undit3s = double.NaN;
                if (this.ThdFunc == HarmonicHdfCalcMode.IeFnd)
                {
                    undu = this.u[0];
                    undi = this.i[0];
                    if (isIecMode)
                    {
                        undut3s = this.calcu3s[0];
                        undit3s = this.calcit[0];
                    }
                }
                else if (this.ThdFunc == HarmonicHdfCalcMode.IeOveral)
                {
                    undu = utotal;
                    undi = itotal;
                    if (isIecMode)
                    {
                        undut3s = utotalt;
                        undit3s = itotalt;
                    }
                }else if (this.ThdFunc == HarmonicHdfCalcMode.IeRange)
                {
                    undu = this.RatedU;
                    undi = this.RatedI;
                    if (isIecMode)
                    {
                        undut3s = this.RatedU;
                        undit3s = this.RatedI;
                    }
                }

                TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.u[0]) / undu), buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.i[0]) / undi), buffer, ref index, ref tagIndex, statusI);

                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcu3s[0]) / undut3s), buffer, ref index, ref tagIndex, statusU);
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcit[0]) / undit3s), buffer, ref index, ref tagIndex, statusI);
                }
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.u[loop]) / undu), buffer, ref index, ref tagIndex, statusU);
                }
                for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                {
                    TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.i[loop]) / undi), buffer, ref index, ref tagIndex, statusI);
                }
                if (isIecMode)
                {
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcu3s[loop]) / undut3s), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcit[loop]) / undit3s), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.uGroup[loop]) / undu), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcUth3Sg[loop]) / undut3s), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.iGroup[loop]) / undi), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcIth3Sg[loop]) / undit3s), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.usubGroup[loop]) / undu), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcUth3Ssg[loop]) / undut3s), buffer, ref index, ref tagIndex, statusU);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.isubGroup[loop]) / undi), buffer, ref index, ref tagIndex, statusI);
                    }
                    for (int loop = 0; loop < this.harmonicTimeNum; loop++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, ((100.0 * this.calcIth3Ssg[loop]) / undit3s), buffer, ref index, ref tagIndex, statusI);
                    }
                    TagDataHelper.MakeDataBuffer(provider, PowerAnalyzer.CalcPhase(this.phiI[4], (this.phiU[0] * 5.0) % 360.0), buffer, ref index, ref tagIndex, DataStatus.Normal);
                    return;
                }
                return;
            }
            TagDataHelper.MakeDataBuffer(provider, this.phiU[0], buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, this.phiI[0], buffer, ref index, ref tagIndex, statusI);
            TagDataHelper.MakeDataBuffer(provider, this.u[0], buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, this.i[0], buffer, ref index, ref tagIndex, statusI);
            if (isIecMode)
            {
                TagDataHelper.MakeDataBuffer(provider, this.calcu3s[0], buffer, ref index, ref tagIndex, statusU);
                TagDataHelper.MakeDataBuffer(provider, this.calcit[0], buffer, ref index, ref tagIndex, statusI);
                return;
            }
        }
    }
}
