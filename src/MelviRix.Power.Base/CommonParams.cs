using System;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 共通参数
    /// </summary>
    public static class CommonParams
    {
        /// <summary>
        /// 5Hz 间谐波的个数 (5Hz ~ 2kHz)
        /// </summary>
        public const int Inter5HzCnt = 400;

        /// <summary>
        /// 闪变滤波器的预热时间 (s)
        /// </summary>
        public const int FlickerInitTime = 20;

        public const int FlickerBaseSampleRate = 10000;

        public static readonly DateTime IPQCreatedDate = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 积分时间上限 (10000h)
        /// </summary>
        public const double MaxIntegralSecond = 10000.0 * 3600.0;
    }

    /// <summary>
    /// 设备参数
    /// </summary>
    public static class CommonDevParams
    {
        /// <summary>
        /// 设备的采样间隔 (s)
        /// </summary>
        public static double Interval { get; set; } = 1.0 / 100000.0;

        public const int IECHighFreqSampleRate = 100000;
    }

    public static class CommonFunc
    {
        public static long GetUnixTime(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        /// <summary>
        /// digits 位数能表示的最大值
        /// </summary>
        public static double GetMaxValue(int digits)
        {
            return System.Math.Pow(10, digits) - 1;
        }
    }
}
