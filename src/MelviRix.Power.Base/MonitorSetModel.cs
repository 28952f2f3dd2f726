/*
 * Display settings for integration and averaging. The integration time is kept as three strings,
 * so whoever reads them must parse them.
 */
using System;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 显示设定: 积分和均值
    /// </summary>
    public class MonitorSetModel
    {
        /// <summary>
        /// Holds text, not a number, and defaults to "0".
        /// </summary>
        public string InteHour { get; set; } = "0";

        public string InteMinute { get; set; } = "0";

        public string InteSecond { get; set; } = "0";

        public DateTime InteEndTime { get; set; }

        public bool IsAutoIntegrate { get; set; }

        public bool IsRepeat { get; set; }

        /// <summary>
        /// 0 无, 1 指数, 2 线性
        /// </summary>
        public int AvgType { get; set; }

        public int AvgConstant { get; set; }

        public double RatedU { get; set; }

        public double RatedI { get; set; }
    }
}
