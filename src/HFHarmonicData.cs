/*
 * Keeps the 2–9 kHz high-frequency harmonic spectrum for one measuring element and turns it into a
 * list of tag definitions and a matching stream of values. InitHFHarmonicData must run first: it
 * sets the band count and start frequency and allocates the four spectrum arrays that every later
 * call reads. MakeTags then defines the tags and MakeData writes the values into a byte buffer.
 * Both follow the same order: the PLL frequency, four reference values, four absolute spectra and
 * four percentage spectra. The shared ref index lets other data be packed before and after this
 * block.
 */
using MelviRix.Power.Base;
using MelviRix.Data.Core;
using System.Collections.Generic;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// 高频谐波数据
    /// </summary>
    public class HFHarmonicData
    {
        //基础谐波数据
        public double[] UHF {get;set;}       //电压2-9K
        public double[] IHF {get;set;}       //电流2-9K
        public double[] UHFt3s {get;set;}    //电压2-9K
        /// <summary>
        /// Element k of each array is the 200 Hz band centred at HfFirst + k * 200 Hz. The tags
        /// name UHFt3s as a 3 s series and IHFt as a 1.5 s series.
        /// </summary>
        public double[] IHFt { get; set; }   //电流2-9K

        //计算方法
        private HarmonicHdfCalcMode ThdFunc { get; set; }
        //额定值
        private double RatedU { get; set; }
        /// <summary>
        /// The rated values are only read in Rated mode, where they stand in for both the plain and
        /// the t references.
        /// </summary>
        private double RatedI { get; set; }
        //谐波分析基准值
        public double Ufnd { get; set; }
        public double Ufndt { get; set; }
        public double Ifnd { get; set; }
        public double Ifndt { get; set; }
        /// <summary>
        /// These totals become the percentage reference when ThdFunc is Total.
        /// </summary>
        public double UTotal { get; set; }
        public double UTotalt { get; set; }
        public double ITotal { get; set; }
        public double ITotalt { get; set; }
        //锁相环基波频率
        public double Pllf { get; set; }

        //起始频率与点数
        public int HfFirst = 2100;
        /// <summary>
        /// These defaults equal what InitHFHarmonicData computes for freq = 50. They are public and
        /// writable, so changing them after the arrays are allocated makes the array lengths
        /// disagree with the loop bounds.
        /// </summary>
        public int HfNum = 35;

        public HFHarmonicData( int thdFuncType, double ratedU, double ratedI )
        {
            // The int is cast without a range check. A value that matches none of the three
            // handled modes leaves every reference NaN in MakeData.
            ThdFunc = (HarmonicHdfCalcMode)thdFuncType;
            RatedU = ratedU;
            RatedI = ratedI;
        }

        public void InitHFHarmonicData( int maxHarmOrder, int freq )
        {
            //暂时强制最大次数为40，误差在低频较大，但要求只有2-10kHz
            maxHarmOrder = 40;
            // Integer division truncates. For freq = 50: (9000 - 2000) / 200 = 35 bands. For freq
            // = 60: (9000 - 2400) / 200 = 33 bands. Either way the last band centre lands at 8900
            // Hz.
            HfNum = (9000 - maxHarmOrder * freq) / 200;
            // The first band centre sits 100 Hz above harmonic 40. That is 2100 Hz at 50 Hz or
            // 2500 Hz at 60 Hz.
            HfFirst = freq * maxHarmOrder + 100;

            // The arrays are replaced on every call, so any earlier values are dropped.
            UHF = new double[ HfNum ];
            IHF = new double[ HfNum ];
            UHFt3s = new double[ HfNum ];
            IHFt = new double[ HfNum ];

            //无效值
            for( int k = 0; k < HfNum; k++ )
            {
                // NaN marks a band as not yet measured, and it carries through the percentage
                // division in MakeData.
                UHF[ k ] = double.NaN;
                IHF[ k ] = double.NaN;
                UHFt3s[ k ] = double.NaN;
                IHFt[ k ] = double.NaN;
            }
        }

        /// <summary>
        /// Builds 5 + 8 * HfNum tags (285 when HfNum is 35). Their order must stay exactly the
        /// order in which MakeData writes values. tagIndex is passed by reference through every
        /// MakeTagInfo call, so whatever those calls do to it carries back to the caller for the
        /// next block.
        /// </summary>
        public List<TagInfo> MakeTags( int elementNo, Element element, ref int tagIndex )
        {
            List<MelviRix.Data.Core.TagInfo> tags = new List<TagInfo>();

            //锁相环基波频率
            tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                string.Format( "HF_E{0}:fPLL", elementNo ),
                string.Format( "HF_E{0}:fPLL", elementNo ),
                "Hz", 6, 0, 100, false ) );

            //基础谐波数据
            tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                string.Format( "HF_E{0}:UHFBase", elementNo ),
                string.Format( "HF_E{0}:UHFBase", elementNo ),
                "V", 6, -element.U_Range, element.U_Range, false ) );
            // The four base tags carry whichever reference MakeData selects for the current
            // ThdFunc, not always the fundamental.
            tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                string.Format( "HF_E{0}:IHFBase", elementNo ),
                string.Format( "HF_E{0}:IHFBase", elementNo ),
                "A", 6, -element.I_Range, element.I_Range, false ) );
            tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                string.Format( "HF_E{0}:UHFBaset", elementNo ),
                string.Format( "HF_E{0}:UHFBaset", elementNo ),
                "V", 6, -element.U_Range, element.U_Range, false ) );
            tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                string.Format( "HF_E{0}:IHFBaset", elementNo ),
                string.Format( "HF_E{0}:IHFBaset", elementNo ),
                "A", 6, -element.I_Range, element.I_Range, false ) );

            //2-10kHz谐波数据
            for( int k = 0; k < HfNum; k++ )
            {
                // Tag names use the band centre frequency. For element 1 and k = 0 at 50 Hz the
                // name is HF_E1:UHF_2100.
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:UHF_{1}", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:UHF_{1}", elementNo, HfFirst + k * 200 ),
                    "V", 6, -element.U_Range, element.U_Range, false ) );
            }
            for( int k = 0; k < HfNum; k++ )
            {
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:UHFt3s_{1}", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:UHFt3s_{1}", elementNo, HfFirst + k * 200 ),
                    "V", 6, -element.U_Range, element.U_Range, false ) );
            }
            for (int k = 0; k < HfNum; k++)
            {
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:IHF_{1}", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:IHF_{1}", elementNo, HfFirst + k * 200 ),
                    "A", 6, -element.I_Range, element.I_Range, false ) );
            }
            for (int k = 0; k < HfNum; k++)
            {
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:IHFt1.5s_{1}", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:IHFt1.5s_{1}", elementNo, HfFirst + k * 200 ),
                    "A", 6, -element.I_Range, element.I_Range, false ) );
            }

            //2-10kHz谐波数据 占 基波 和 基础谐波 的比例
            for( int k = 0; k < HfNum; k++ )
            {
                // The percentage tags use 4 decimals and a fixed 0–100 range instead of the
                // element's measuring range.
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:UHF_{1}%", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:UHF_{1}%", elementNo, HfFirst + k * 200 ),
                    "%", 4, 0, 100, false ) );
            }
            for( int k = 0; k < HfNum; k++ )
            {
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:UHFt3s_{1}%", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:UHFt3s_{1}%", elementNo, HfFirst + k * 200 ),
                    "%", 4, 0, 100, false ) );
            }
            for (int k = 0; k < HfNum; k++)
            {
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:IHF_{1}%", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:IHF_{1}%", elementNo, HfFirst + k * 200 ),
                    "%", 4, 0, 100, false ) );
            }
            for (int k = 0; k < HfNum; k++)
            {
                tags.Add( TagInfoHelper.MakeTagInfo( ref tagIndex,
                    string.Format( "HF_E{0}:IHFt1.5s_{1}%", elementNo, HfFirst + k * 200 ),
                    string.Format( "HF_E{0}:IHFt1.5s_{1}%", elementNo, HfFirst + k * 200 ),
                    "%", 4, 0, 100, false ) );
            }

            return tags;
        }

        public void MakeData(byte[] buffer, ref int index)
        {
            //基础谐波数据 - 本次测量的基波  RT基波
            double ufnd   = double.NaN;
            double ifnd   = double.NaN;
            double ufndt  = double.NaN;
            double ifndt  = double.NaN;
            // Only the three listed modes pick a reference. Any other value keeps all four at NaN,
            // and every percentage becomes NaN as well.
            if (ThdFunc == HarmonicHdfCalcMode.Fundamental)
            {//基波
                ufnd = Ufnd;
                ifnd = Ifnd;
                ufndt = Ufndt;
                ifndt = Ifndt;
            }
            else if( ThdFunc == HarmonicHdfCalcMode.Total )
            {//总
                ufnd = UTotal;
                ifnd = ITotal;
                ufndt = UTotalt;
                ifndt = ITotalt;
            }
            else if( ThdFunc == HarmonicHdfCalcMode.Rated )
            {//额定值
                // Rated mode has no separate t reference, so the rated value serves for both
                // windows.
                ufnd = RatedU;
                ifnd = RatedI;
                ufndt = RatedU;
                ifndt = RatedI;
            }
            // The write order must match MakeTags tag by tag. Moving, adding or removing a write
            // shifts every later value onto the wrong tag.
            TagDataHelper.MakeDataBuffer(Pllf, buffer, ref index);
            TagDataHelper.MakeDataBuffer(ufnd, buffer, ref index);
            TagDataHelper.MakeDataBuffer(ifnd, buffer, ref index);
            TagDataHelper.MakeDataBuffer(ufndt, buffer, ref index);
            TagDataHelper.MakeDataBuffer(ifndt, buffer, ref index);

            //谐波数据
            for (int k = 0; k < HfNum; k++)
            {
                // HfNum sets the loop bound, so the arrays must already have been allocated with
                // at least that length by InitHFHarmonicData.
                TagDataHelper.MakeDataBuffer(UHF[k], buffer, ref index);
            }
            for (int k = 0; k < HfNum; k++)
            {
                TagDataHelper.MakeDataBuffer(UHFt3s[k], buffer, ref index);
            }
            for (int k = 0; k < HfNum; k++)
            {
                TagDataHelper.MakeDataBuffer(IHF[k], buffer, ref index);
            }
            for (int k = 0; k < HfNum; k++)
            {
                TagDataHelper.MakeDataBuffer(IHFt[k], buffer, ref index);
            }

            //按照频谱图绘制时占基波和基础谐波的比例计算的数据
            //谐波数据
            for (int k = 0; k < HfNum; k++)
            {
                // Example: UHF[k] = 2 V with ufnd = 230 V gives 100 * 2 / 230 ≈ 0.87 %. A zero
                // reference gives Infinity, or NaN when the band is also zero, because double
                // division does not throw.
                TagDataHelper.MakeDataBuffer(100 * UHF[k] / ufnd, buffer, ref index);
            }
            for (int k = 0; k < HfNum; k++)
            {
                // The t spectra are divided by the t references, so each window is scaled against
                // its own reference value.
                TagDataHelper.MakeDataBuffer(100 * UHFt3s[k] / ufndt, buffer, ref index);
            }
            for (int k = 0; k < HfNum; k++)
            {
                TagDataHelper.MakeDataBuffer(100 * IHF[k] / ifnd, buffer, ref index);
            }
            for (int k = 0; k < HfNum; k++)
            {
                // After this loop index points just past the 5 + 8 * HfNum values, ready for the
                // next writer.
                TagDataHelper.MakeDataBuffer(100 * IHFt[k] / ifndt, buffer, ref index);
            }
        }
    }
}
