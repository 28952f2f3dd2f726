namespace MelviRix.Power.Base
{
    /// <summary>
    /// 元素设定
    /// </summary>
    public class ProjectElementSetting
    {
        /// <summary>
        /// 电压量程 x 1000
        /// </summary>
        public double URealRange { get; set; }

        /// <summary>
        /// 电流量程 x 1000
        /// </summary>
        public double IRealRange { get; set; }

        public bool IsFreqFilterOn { get; set; }

        public int FreqFilter { get; set; }

        public bool IsFreqDCOff { get; set; }

        /// <summary>
        /// S = Urms*Irms, Umn*Irms, Umn*Imn, Udc*Idc (0..3)
        /// </summary>
        public int SFunction { get; set; }

        /// <summary>
        /// 同期源: 0 本元素的 U; 1 U1, 2 I1, 3 U2, 4 I2 ...
        /// </summary>
        public int Synchronization { get; set; }

        public int Wiring { get; set; }

        /// <summary>
        /// 0 = 自动量程
        /// </summary>
        public int URange { get; set; }

        /// <summary>
        /// 0 = 自动量程
        /// </summary>
        public int IRange { get; set; }
    }
}
