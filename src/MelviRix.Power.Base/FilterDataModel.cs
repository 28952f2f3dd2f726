/*
 * Single process-wide store of the caller's channel arrays, addressed by absolute sample number.
 * SetData records the arrays, the number of the first sample and the interval, replacing whatever
 * was stored before. Reads go through GetCalcData or GetCalcDataList and return NaN outside the
 * stored range. FilterType is accepted but ignored, and GetCutoff always reports 0.
 */
using System.Collections.Generic;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 分析器读取的采样数据。数据按调用者给出的样子保存 (无滤波, 截止频率 0)。
    /// </summary>
    public class FilterDataModel
    {
        private static FilterDataModel _instance = new FilterDataModel();

        public static FilterDataModel Instance
        {
            get { return _instance; }
        }

        private double[][] channels = new double[0][];

        private FilterDataModel() { }

        public int TagNum { get; private set; }

        /// <summary>
        /// 第一个采样点的序号
        /// </summary>
        public long OriginNo { get; private set; }

        public int DataNum { get; private set; }

        /// <summary>
        /// 采样间隔 (s)
        /// </summary>
        public double Interval { get; private set; }

        /// <summary>
        /// 通道顺序 U1, I1, U2, I2 ...
        /// </summary>
        public void SetData(long originNo, double interval, double[][] channels)
        {
            // The arrays are kept by reference, so later changes by the caller show up in reads.
            this.channels = channels;
            OriginNo = originNo;
            Interval = interval;
            TagNum = channels.Length;
            // Every channel is taken to have channel 0's length. An empty array gives DataNum 0.
            DataNum = channels.Length > 0 ? channels[0].Length : 0;
        }

        /// <summary>
        /// 序号为 no 的采样值, 不在数据中时为 NaN
        /// </summary>
        public double GetCalcData(FilterType type, int ch, long no)
        {
            // With OriginNo 0 and DataNum 300000, only numbers 0..299999 are valid. An
            // out-of-range channel or number gives NaN rather than an exception.
            if (ch < 0 || ch >= TagNum || no < OriginNo || no >= OriginNo + DataNum)
            {
                return double.NaN;
            }
            // Subtracting OriginNo turns the absolute number into an array index.
            return channels[ch][no - OriginNo];
        }

        public List<double> GetCalcDataList(FilterType type, int ch, long startNo, int count)
        {
            List<double> list = new List<double>(count);
            // The list always holds count entries. Reading from -5 with OriginNo 0 gives five NaN
            // entries first.
            for (long no = startNo; no < startNo + count; no++)
            {
                list.Add(GetCalcData(type, ch, no));
            }
            return list;
        }

        public double GetCutoff(FilterType type, int ch)
        {
            // Always 0, whatever the arguments, matching the unfiltered storage.
            return 0;
        }
    }
}
