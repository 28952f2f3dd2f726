/*
 * Plain bag of analysis settings with no validation. IecMode holds the numbers of IECFreqModes and
 * AnalyzeInterval is in milliseconds. The example sets only AnalyzeInterval, so every other field
 * stays at 0 or false.
 */
namespace MelviRix.Power.Base
{
    /// <summary>
    /// 分析参数
    /// </summary>
    public class AnalyzeParam
    {
        public bool IsIECMode { get; set; }

        /// <summary>
        /// 0 自动, 50, 60
        /// </summary>
        public int IecMode { get; set; }

        /// <summary>
        /// 分析间隔 (ms)
        /// </summary>
        public int AnalyzeInterval { get; set; }

        public double RatedU { get; set; }

        public double RatedI { get; set; }

        public double RatedP { get; set; }

        public int HarmonicMode { get; set; }

        public int CycleMode { get; set; }

        public double HarmonicDevLimit { get; set; }

        public double HarmonicCalcWidth { get; set; }

        public int FliterCutoff1 { get; set; }

        public int FliterCutoff2 { get; set; }

        /// <summary>
        /// 0 120V, 其他 230V
        /// </summary>
        public int VolType { get; set; }

        /// <summary>
        /// 0 50Hz, 1 60Hz
        /// </summary>
        public int FreqType { get; set; }
    }
}
