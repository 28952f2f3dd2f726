/*
 * Holds one element's interharmonic results and turns them into tag definitions and a packed data
 * buffer. Each element has eight per-order arrays: voltage and current, group and subgroup, each
 * with a plain and a "t" variant. It also has four 5 Hz bin arrays. The constructor fills all of
 * them with NaN, and a calculation step writes into the public arrays before MakeData reads them.
 * MakeTags and MakeData walk the same blocks in the same order and share the running tagIndex by
 * ref. They must therefore be called with the same isCalc and isIHF flags, or buffer slots will
 * not line up with tag definitions. MakeData first writes absolute values, then percentages
 * against a reference that ThdFunc selects.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// One instance serves one element, identified by elementIndex. Array lengths are fixed at
    /// construction and are never resized here.
    /// </summary>
    public class InterHarmonicData
    {
        /// <summary>
        /// Voltage group value per order, length times; slot i is labelled "Uig_{i+1}", so slot 0
        /// is order 1.
        /// </summary>
        public double[] UIHarmGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Current group value per order; slot i is labelled "Iig_{i+1}" and carries the current
        /// status flag in MakeData.
        /// </summary>
        public double[] IIHarmGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Voltage subgroup value per order, labelled "Uisg_{i+1}"; its percentage uses the same
        /// Uref as the group values.
        /// </summary>
        public double[] UIHarmSubGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Current subgroup value per order, labelled "Iisg_{i+1}", with Iref as its percentage
        /// reference.
        /// </summary>
        public double[] IIHarmSubGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Voltage 5 Hz bins, length inter5HzCnt; bin i is labelled (i+1)*5 Hz, so i=0 is 5 Hz and
        /// i=2 is 15 Hz.
        /// </summary>
        public double[] U5
        {
            get;
            set;
        }

        /// <summary>
        /// Current 5 Hz bins, indexed like U5 and emitted only for elements 0 to 2 when isIHF is
        /// set.
        /// </summary>
        public double[] I5
        {
            get;
            set;
        }

        /// <summary>
        /// The "t" voltage 5 Hz bins, whose display name carries "3s"; their percentages divide by
        /// Urms3sref instead of Uref.
        /// </summary>
        public double[] U5t
        {
            get;
            set;
        }

        /// <summary>
        /// The "t" current 5 Hz bins, whose display name carries "1.5s"; their percentages divide
        /// by Irms3sref.
        /// </summary>
        public double[] I5t
        {
            get;
            set;
        }

        /// <summary>
        /// The "t" voltage group values per order, shown as "Uigt3s_{n}" and divided by Urms3sref
        /// for percentages.
        /// </summary>
        public double[] UIHarmGt3s
        {
            get;
            set;
        }

        /// <summary>
        /// The "t" voltage subgroup values per order, shown as "Uisgt3s_{n}".
        /// </summary>
        public double[] UIHarmSGt3s
        {
            get;
            set;
        }

        /// <summary>
        /// The "t" current group values per order, shown as "Iigt1.5s_{n}" and divided by
        /// Irms3sref.
        /// </summary>
        public double[] IIHarmGt
        {
            get;
            set;
        }

        /// <summary>
        /// The "t" current subgroup values per order, shown as "Iisgt1.5s_{n}".
        /// </summary>
        public double[] IIHarmSGt
        {
            get;
            set;
        }

        /// <summary>
        /// Selects where MakeData takes its percentage denominators. A value matching none of
        /// Fundamental, Total or Rated leaves every reference NaN, so every percentage comes out
        /// NaN.
        /// </summary>
        private HarmonicHdfCalcMode ThdFunc
        {
            get;
            set;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the 5 Hz arrays are sized
        /// from this value; later changes to CommonParams do not resize them.
        /// </summary>
        private int inter5HzCnt = CommonParams.Inter5HzCnt;

        /// <summary>
        /// Zero-based index; tag names use elementIndex + 1, and the 5 Hz blocks appear only while
        /// it is 2 or less.
        /// </summary>
        private int elementIndex = -1;

        /// <summary>
        /// When false, MakeTags returns an empty list and MakeData writes nothing, regardless of
        /// the other flags.
        /// </summary>
        private bool isIecMode = false;

        /// <summary>
        /// Loop bound for all eight per-order blocks; it equals the constructor's times argument,
        /// so it matches every per-order array length.
        /// </summary>
        private int harmonicTimeNum = 0;

        /// <summary>
        /// Used only in Rated mode, where it serves as both Uref and Urms3sref.
        /// </summary>
        private double RatedU
        {
            get;
            set;
        }

        private double RatedI
        {
            get;
            set;
        }

        private double RatedP
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at 11 from the constructor; SetInterharmTimeNum may switch it to 9.
        /// </summary>
        public int interharmTimeNum = 0;

        /// <summary>
        /// thdFuncType is cast to HarmonicHdfCalcMode without a range check. times sets the length
        /// of all eight per-order arrays; times = 0 gives empty arrays, and then only the 5 Hz
        /// blocks can emit anything.
        /// </summary>
        public InterHarmonicData(int eleIndex, int times, int thdFuncType, double ratedU, double ratedI, double ratedP, bool isIecMode)
        {
            this.elementIndex = eleIndex;
            this.isIecMode = isIecMode;
            this.ThdFunc = (HarmonicHdfCalcMode)thdFuncType;
            this.RatedU = ratedU;
            this.RatedI = ratedI;
            this.RatedP = ratedP;
            // This is the same value SetInterharmTimeNum assigns for 60, so an instance behaves as
            // 60 until told otherwise.
            this.interharmTimeNum = 11;
            this.UIHarmGroup = new double[times];
            this.IIHarmGroup = new double[times];
            this.UIHarmSubGroup = new double[times];
            this.IIHarmSubGroup = new double[times];
            this.UIHarmGt3s = new double[times];
            this.IIHarmGt = new double[times];
            this.UIHarmSGt3s = new double[times];
            this.IIHarmSGt = new double[times];
            // NaN marks slots the calculation never filled; such a slot serializes as NaN, and its
            // percentage stays NaN because NaN divided by anything is NaN.
            for (int i = 0; i < times; i++)
            {
                this.UIHarmGroup[i] = double.NaN;
                this.IIHarmGroup[i] = double.NaN;
                this.UIHarmSubGroup[i] = double.NaN;
                this.IIHarmSubGroup[i] = double.NaN;
                this.UIHarmGt3s[i] = double.NaN;
                this.IIHarmGt[i] = double.NaN;
                this.UIHarmSGt3s[i] = double.NaN;
                this.IIHarmSGt[i] = double.NaN;
            }
            this.harmonicTimeNum = times;
            // All four 5 Hz arrays share one length, which MakeTags and MakeData rely on when they
            // loop to inter5HzCnt over each of them.
            this.U5 = new double[inter5HzCnt];
            this.I5 = new double[inter5HzCnt];
            this.U5t = new double[inter5HzCnt];
            this.I5t = new double[inter5HzCnt];
            for (int j = 0; j < inter5HzCnt; j++)
            {
                this.U5[j] = double.NaN;
                this.I5[j] = double.NaN;
                this.U5t[j] = double.NaN;
                this.I5t[j] = double.NaN;
            }
        }

        /// <summary>
        /// Maps a nominal frequency to the count: 50 gives 9 and 60 gives 11. Any other value
        /// leaves the current count unchanged.
        /// </summary>
        public void SetInterharmTimeNum(int freqType)
        {
            if (freqType == 50)
            {
                this.interharmTimeNum = 9;
            }
            else
            {
                // Any frequency other than 50 or 60 returns here without touching the count.
                if (freqType != 60)
                    return;
                this.interharmTimeNum = 11;
            }
        }

        /// <summary>
        /// Builds the tag definitions in exactly the order MakeData writes values. With both 5 Hz
        /// sections present it yields 8*inter5HzCnt + 16*harmonicTimeNum tags; for example, times =
        /// 50 without isIHF gives 16*50 = 800 tags. tagIndex is passed by ref into every
        /// MakeTagInfo call, so numbering continues across successive elements and calls.
        /// </summary>
        public List<TagInfo> MakeTags(bool isCalc, bool isIHF, Element element, ref int tagIndex)
        {
            // One-based number for the names: elementIndex 0 produces "IH1:..." and "IH_E1:...".
            int elementNum = this.elementIndex + 1;
            List<TagInfo> tagInfoList = new List<TagInfo>();
            // Without both flags the method returns the empty list, and MakeData then writes no
            // values, which keeps the two in step.
            if (isCalc && this.isIecMode)
            {
                if (isIHF && this.elementIndex <= 2)
                {
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        // Absolute voltage tags are bounded by ±element.U_Range. For elementIndex
                        // 0 and i = 0, this produces "IH1:Ui_5Hz".
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Ui_{1}Hz", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Ui_{1}Hz", elementNum, (i + 1) * 5), "V", 6, -element.U_Range, element.U_Range, false));
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uit_{1}Hz", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Uit3s_{1}Hz", elementNum, (i + 1) * 5), "V", 6, -element.U_Range, element.U_Range, false));
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Ii_{1}Hz", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Ii_{1}Hz", elementNum, (i + 1) * 5), "A", 6, -element.I_Range, element.I_Range, false));
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iit_{1}Hz", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Iit1.5s_{1}Hz", elementNum, (i + 1) * 5), "A", 6, -element.I_Range, element.I_Range, false));
                    }
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uig_{1}", elementNum, i + 1), string.Format("IH_E{0}:Uig_{1}", elementNum, i + 1), "V", 6, -element.U_Range, element.U_Range, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uigt_{1}", elementNum, i + 1), string.Format("IH_E{0}:Uigt3s_{1}", elementNum, i + 1), "V", 6, -element.U_Range, element.U_Range, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iig_{1}", elementNum, i + 1), string.Format("IH_E{0}:Iig_{1}", elementNum, i + 1), "A", 6, -element.I_Range, element.I_Range, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iigt_{1}", elementNum, i + 1), string.Format("IH_E{0}:Iigt1.5s_{1}", elementNum, i + 1), "A", 6, -element.I_Range, element.I_Range, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uisg_{1}", elementNum, i + 1), string.Format("IH_E{0}:Uisg_{1}", elementNum, i + 1), "V", 6, -element.U_Range, element.U_Range, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uisgt_{1}", elementNum, i + 1), string.Format("IH_E{0}:Uisgt3s_{1}", elementNum, i + 1), "V", 6, -element.U_Range, element.U_Range, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iisg_{1}", elementNum, i + 1), string.Format("IH_E{0}:Iisg_{1}", elementNum, i + 1), "A", 6, -element.I_Range, element.I_Range, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iisgt_{1}", elementNum, i + 1), string.Format("IH_E{0}:Iisgt1.5s_{1}", elementNum, i + 1), "A", 6, -element.I_Range, element.I_Range, false));
                }
                // The percentage section repeats the absolute layout with a "%" suffix and a 0 to
                // 100 range, using the same isIHF and elementIndex gate.
                if (isIHF && this.elementIndex <= 2)
                {
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Ui_{1}Hz%", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Ui_{1}Hz%", elementNum, (i + 1) * 5), "%", 4, 0, 100, false));
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uit_{1}Hz%", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Uit3s_{1}Hz%", elementNum, (i + 1) * 5), "%", 4, 0, 100, false));
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Ii_{1}Hz%", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Ii_{1}Hz%", elementNum, (i + 1) * 5), "%", 4, 0, 100, false));
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iit_{1}Hz%", elementNum, (i + 1) * 5), string.Format("IH_E{0}:Iit1.5s_{1}Hz%", elementNum, (i + 1) * 5), "%", 4, 0, 100, false));
                    }
                }
                // Per-order percentage tags follow the same eight-block order as the absolute ones
                // above.
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uig_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Uig_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uigt_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Uigt3s_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iig_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Iig_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iigt_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Iigt1.5s_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uisg_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Uisg_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Uisgt_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Uisgt3s_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iisg_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Iisg_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, string.Format("IH{0}:Iisgt_{1}%", elementNum, i + 1), string.Format("IH_E{0}:Iisgt1.5s_{1}%", elementNum, i + 1), "%", 4, 0, 100, false));
                }
            }
            return tagInfoList;
        }

        /// <summary>
        /// Appends one value per tag to buffer through TagDataHelper.MakeDataBuffer, passing index
        /// and tagIndex by ref so each call continues where the previous left off. harmData is read
        /// only in the percentage section; in Fundamental or Total mode a null harmData throws
        /// there, after the absolute values have already been written.
        /// </summary>
        public void MakeData(IDataProvider provider, HarmonicData harmData, bool isCalc, bool isIHF, bool isUOverRange, bool isIOverRange, byte[] buffer, ref int index, ref int tagIndex)
        {
            DataStatus uStatus = DataStatus.Normal;
            DataStatus iStatus = DataStatus.Normal;
            // An over-range input marks every voltage value, absolute and percentage alike, as
            // Invalid; the numbers themselves are still written.
            if (isUOverRange)
            {
                uStatus = DataStatus.Invalid;
            }
            // Current values get their own status, so a current over-range leaves voltage values
            // Normal.
            if (isIOverRange)
            {
                iStatus = DataStatus.Invalid;
            }
            if (isCalc && this.isIecMode)
            {
                // The gate must match MakeTags exactly, because the 5 Hz blocks either appear in
                // both or in neither.
                if (isIHF && this.elementIndex <= 2)
                {
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.U5[i], buffer, ref index, ref tagIndex, uStatus);
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.U5t[i], buffer, ref index, ref tagIndex, uStatus);
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.I5[i], buffer, ref index, ref tagIndex, iStatus);
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        TagDataHelper.MakeDataBuffer(provider, this.I5t[i], buffer, ref index, ref tagIndex, iStatus);
                    }
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.UIHarmGroup[i], buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.UIHarmGt3s[i], buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.IIHarmGroup[i], buffer, ref index, ref tagIndex, iStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.IIHarmGt[i], buffer, ref index, ref tagIndex, iStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.UIHarmSubGroup[i], buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.UIHarmSGt3s[i], buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.IIHarmSubGroup[i], buffer, ref index, ref tagIndex, iStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    TagDataHelper.MakeDataBuffer(provider, this.IIHarmSGt[i], buffer, ref index, ref tagIndex, iStatus);
                }

                //HDF
                double Uref = Double.NaN;

                double Iref = Double.NaN;

                double Pref = Double.NaN;

                double Urms3sref = Double.NaN;

                double Irms3sref = Double.NaN;

                double Prms3sref = Double.NaN;

                // Picks the denominators. Fundamental uses slot 0 of the harmData arrays, Total
                // uses the harmData totals, and Rated uses the constructor values. Plain values
                // divide by the plain reference and "t" values by the "t" reference; P references
                // are set alongside but are not divided into anything in this method.
                if (this.ThdFunc == HarmonicHdfCalcMode.Fundamental)
                {
                    Uref = harmData.U[0];
                    Iref = harmData.I[0];
                    Pref = harmData.P[0];

                    Urms3sref = harmData.Ut3s[0];
                    Irms3sref = harmData.It[0];
                    Prms3sref = harmData.Pt[0];
                }
                else if (this.ThdFunc == HarmonicHdfCalcMode.Total)
                {
                    Uref = harmData.utotal;
                    Iref = harmData.itotal;
                    Pref = harmData.ptotal;

                    Urms3sref = harmData.utotalt;
                    Irms3sref = harmData.itotalt;
                    Prms3sref = harmData.ptotalt;
                }
                else if (this.ThdFunc == HarmonicHdfCalcMode.Rated)
                {
                    // In Rated mode the plain and "t" references are identical, so Ui and Uit
                    // percentages share a denominator.
                    Uref = this.RatedU;
                    Iref = this.RatedI;
                    Pref = this.RatedP;

                    Urms3sref = this.RatedU;
                    Irms3sref = this.RatedI;
                    Prms3sref = this.RatedP;
                }

                // A zero reference gives ±Infinity or NaN from double division rather than an
                // exception, and results are not clamped to the 0 to 100 tag range.
                if (isIHF && this.elementIndex <= 2)
                {
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        // Worked case: U5[i] = 2.3 with Uref = 230 gives 100 * 2.3 / 230 = 1.0.
                        double value = 100 * (this.U5[i]) / (Uref);
                        TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, uStatus);
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        double value = 100 * (this.U5t[i]) / (Urms3sref);
                        TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, uStatus);
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        double value = 100 * (this.I5[i]) / (Iref);
                        TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, iStatus);
                    }
                    for (int i = 0; i < this.inter5HzCnt; i++)
                    {
                        double value = 100 * (this.I5t[i]) / (Irms3sref);
                        TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, iStatus);
                    }
                }
                // Per-order percentages keep the same eight-block order, each block divided by its
                // matching plain or "t" reference.
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    // Worked case: UIHarmGroup[i] = 4.6 with Uref = 230 gives 100 * 4.6 / 230 =
                    // 2.0.
                    double value = 100 * (this.UIHarmGroup[i]) / (Uref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    double value = 100 * (this.UIHarmGt3s[i]) / (Urms3sref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    double value = 100 * (this.IIHarmGroup[i]) / (Iref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, iStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    // Current "t" values divide by Irms3sref, which Fundamental mode takes from
                    // harmData.It[0].
                    double value = 100 * (this.IIHarmGt[i]) / (Irms3sref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, iStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    double value = 100 * (this.UIHarmSubGroup[i]) / (Uref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    double value = 100 * (this.UIHarmSGt3s[i]) / (Urms3sref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, uStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    double value = 100 * (this.IIHarmSubGroup[i]) / (Iref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, iStatus);
                }
                for (int i = 0; i < this.harmonicTimeNum; i++)
                {
                    // The last block written; after it, index and tagIndex point past this
                    // element's data, ready for the next caller.
                    double value = 100 * (this.IIHarmSGt[i]) / (Irms3sref);
                    TagDataHelper.MakeDataBuffer(provider, value, buffer, ref index, ref tagIndex, iStatus);
                }
            }
        }
    }
}
