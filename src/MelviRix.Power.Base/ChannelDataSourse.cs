/*
 * Finds zero crossings and frequency for one channel's sample list, then turns them into an
 * absolute whole-cycle window CycleStartNo..CycleEndNo. CalcFreqIns fills ZeroPoints,
 * ZeroPointsCnt, FirstZeroPointStatus and FreqIns through PQAnalyzerProxy.CalcFreq. CalcCycleInfo
 * reads those fields, so it must run after CalcFreqIns. ElementDataSourse copies a channel's
 * window into its power window or its harmonic window.
 */
using System.Collections.Generic;
using System.Linq;
using MelviRix.LibPQAnalyzerProxy;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 一个通道的零点和频率, 以及由此得到的整周期窗口
    /// </summary>
    public class ChannelDataSourse
    {
        public double FreqIns { get; set; }

        public double Freq { get; set; }

        public double FreqCutoff { get; set; }

        /// <summary>
        /// 全部零点 (上升和下降) 在数据链表中的位置
        /// </summary>
        public long[] ZeroPoints { get; set; } = new long[0];

        public int ZeroPointsCnt { get; set; }

        /// <summary>
        /// 1 第一个零点为上升, 2 为下降
        /// </summary>
        public int FirstZeroPointStatus { get; set; }

        /// <summary>
        /// 整周期窗口的起始采样序号
        /// </summary>
        internal long CycleStartNo { get; private set; }

        /// <summary>
        /// 整周期窗口的结束采样序号
        /// </summary>
        internal long CycleEndNo { get; private set; }

        /// <summary>
        /// 求数据链表的零点和频率
        /// </summary>
        public void CalcFreqIns(bool isDcOff, double range, int maxFreq, int rate, List<double> samples, bool isFilter)
        {
            double[] data = samples.ToArray();
            // One slot per sample. Only the first count entries are kept afterwards.
            long[] points = new long[data.Length];
            double freq = 0;
            int count = 0;
            ushort firstType = 0;

            // Frequency, crossing count and type of the first crossing come back through the ref
            // arguments.
            PQAnalyzerProxy.CalcFreq(isFilter, isDcOff, range, (uint)rate, data, (uint)data.Length, points, ref freq, ref count, ref firstType);

            ZeroPoints = points.Take(count).ToArray();
            ZeroPointsCnt = count;
            FirstZeroPointStatus = firstType;
            FreqIns = freq;
        }

        /// <summary>
        /// 把零点换成采样序号: 区间内的整周期 (IEC: 从第一个上升零点起 10 个周期 (50Hz) 或 12 个周期 (60Hz))。
        /// 零点不足 3 个时为整个区间。
        /// </summary>
        /// <param name="listStartNo">数据链表第一个点的序号 (区间起点前 5 点)</param>
        public void CalcCycleInfo(IECFreqModes mode, long listStartNo, bool isIECMode, int analyzeInterval, int dataNum)
        {
            // The list starts 5 samples before the interval, so first is the interval's first
            // sample.
            long first = listStartNo + 5;
            Freq = FreqIns;
            CycleStartNo = first;
            // Default window is the whole interval. For example, listStartNo 995 and dataNum
            // 100000 give 1000..100999.
            CycleEndNo = first + dataNum - 1;

            int start = -1;
            // Finds the first crossing at or after the interval start. In IEC mode it must also be
            // rising.
            for (int k = 0; k < ZeroPointsCnt && start < 0; k++)
            {
                // Crossings alternate direction, so even k has the same direction as the first
                // one. With FirstZeroPointStatus 2 (falling), k = 1 is rising.
                bool isRising = (k % 2 == 0) == (FirstZeroPointStatus == 1);
                if (listStartNo + ZeroPoints[k] >= first && (isRising || !isIECMode))
                {
                    start = k;
                }
            }

            // With fewer than 3 crossings, or none after the start, the whole-interval default
            // stays.
            if (ZeroPointsCnt < 3 || start < 0)
            {
                return;
            }

            // Steps forward an even number of crossings, which is whole cycles. With 10 crossings
            // and start 1: 2 × ((10 - 1 - 1) / 2) = 8, so end = 9 and the window holds 4 cycles.
            int end = start + 2 * ((ZeroPointsCnt - 1 - start) / 2);
            if (isIECMode)
            {
                // 12 cycles for 60 Hz, or for Auto with a measured frequency of 55 Hz or more;
                // otherwise 10 cycles. At 50 Hz, 10 cycles are 200 ms.
                int cycles = (mode == IECFreqModes.Hz60 || (mode == IECFreqModes.Auto && Freq >= 55)) ? 12 : 10;
                // Two crossings per cycle. If fewer cycles exist, only those are used.
                end = System.Math.Min(end, start + 2 * cycles);
            }

            // If end equals start, no full cycle was found and the default window stays.
            if (end > start)
            {
                CycleStartNo = listStartNo + ZeroPoints[start];
                // The -1 ends the window on the sample just before the closing crossing, so it
                // holds only the full cycles.
                CycleEndNo = listStartNo + ZeroPoints[end] - 1;
            }
        }
    }

    /// <summary>
    /// 一个元素的同期: 功率和谐波的计算窗口
    /// </summary>
    public class ElementDataSourse
    {
        /// <summary>
        /// Voltage and current each get their own channel instance.
        /// </summary>
        public ChannelDataSourse UDataSourse { get; set; } = new ChannelDataSourse();

        public ChannelDataSourse IDataSourse { get; set; } = new ChannelDataSourse();

        public bool IsLead { get; set; }

        public double PLLFreq { get; set; }

        public long StartDataNo { get; set; }

        public long EndDataNo { get; set; }

        public long HarmStartNo { get; set; }

        public long HarmEndNo { get; set; }

        public PeriodWaveDataModel PeriodWaveData { get; set; } = new PeriodWaveDataModel();

        /// <summary>
        /// The channel's CalcCycleInfo must already have run, or a zero window is copied. Its Freq
        /// becomes PLLFreq.
        /// </summary>
        public void SetSynchronization(ChannelDataSourse sync)
        {
            StartDataNo = sync.CycleStartNo;
            EndDataNo = sync.CycleEndNo;
            PLLFreq = sync.Freq;
        }

        public void SetHarmSynchronization(ChannelDataSourse sync)
        {
            HarmStartNo = sync.CycleStartNo;
            HarmEndNo = sync.CycleEndNo;
        }

        public ElementDataSourse Copy()
        {
            // Shallow copy: UDataSourse, IDataSourse and PeriodWaveData remain the same objects in
            // both copies.
            return (ElementDataSourse)MemberwiseClone();
        }
    }
}
