/*
 * Working data and results for the Δ computation of one wiring group. Four per-sample lists cover
 * the A, B and C voltages and the C current. Each quantity has an ...rms and ...mn pair, including
 * the line quantities ab, bc and ca. The example prints DeltaUabrms, DeltaUbcrms and DeltaUcarms
 * for its Σ group.
 */
using System.Collections.Generic;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 接线组的 Δ 运算: 采样链表和结果
    /// </summary>
    public class DeltaItem
    {
        /// <summary>
        /// 接线方式 (SigmaElement.Wiring)
        /// </summary>
        public int DeltaType { get; set; }

        /// <summary>
        /// Every instance starts with four empty lists of its own. Only phase C has a current list.
        /// </summary>
        public List<double> DeltaAUList { get; set; } = new List<double>();
        public List<double> DeltaBUList { get; set; } = new List<double>();
        public List<double> DeltaCUList { get; set; } = new List<double>();
        public List<double> DeltaCIList { get; set; } = new List<double>();

        public double DeltaUarms { get; set; }
        public double DeltaUamn { get; set; }
        public double DeltaUbrms { get; set; }
        public double DeltaUbmn { get; set; }
        public double DeltaUcrms { get; set; }
        public double DeltaUcmn { get; set; }
        public double DeltaIcrms { get; set; }
        public double DeltaIcmn { get; set; }
        public double DeltaUabrms { get; set; }
        public double DeltaUabmn { get; set; }
        public double DeltaUbcrms { get; set; }
        public double DeltaUbcmn { get; set; }
        public double DeltaUcarms { get; set; }
        public double DeltaUcamn { get; set; }
    }
}
