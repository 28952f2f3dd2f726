/*
 * One cycle of voltage and current waveform for an element, with the position of its middle zero
 * crossing. Each ElementDataSourse creates one, and Copy shares it.
 */
using System.Collections.Generic;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 一个周期的波形
    /// </summary>
    public class PeriodWaveDataModel
    {
        public int ElementNo { get; set; }

        /// <summary>
        /// 周期中间零点的位置
        /// </summary>
        public long MidZeroPointNo { get; set; }

        /// <summary>
        /// Both lists start empty.
        /// </summary>
        public List<double> UList { get; set; } = new List<double>();

        public List<double> IList { get; set; } = new List<double>();
    }
}
