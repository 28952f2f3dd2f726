/*
 * Flat result record for one element or Σ group. Every value is 0 until set. Voltage and current
 * each have rms, mn, dc, ac and peak values; power, factor, phase and frequencies come next,
 * followed by integration values.
 */
namespace MelviRix.Power.Base
{
    /// <summary>
    /// 一个元素 (或求和组) 的功率测量值和积分值
    /// </summary>
    public class PowerItem
    {
        public double Urms { get; set; }
        public double Umn { get; set; }
        public double Udc { get; set; }
        public double Uac { get; set; }
        public double UpkPlus { get; set; }
        public double UpkMinus { get; set; }
        /// <summary>
        /// Besides Upk there are separate positive and negative peaks; the current values below
        /// follow the same pattern.
        /// </summary>
        public double Upk { get; set; }
        public double Irms { get; set; }
        public double Imn { get; set; }
        public double Idc { get; set; }
        public double Iac { get; set; }
        public double IpkPlus { get; set; }
        public double IpkMinus { get; set; }
        public double Ipk { get; set; }
        public double ActivePow { get; set; }
        public double ApparentPow { get; set; }
        public double ReactivePow { get; set; }
        public double PF { get; set; }
        /// <summary>
        /// Phase carries no sign of direction. IsLead holds lead or lag separately.
        /// </summary>
        public double Phase { get; set; }
        public bool IsLead { get; set; }
        public double UFreq { get; set; }
        public double IFreq { get; set; }
        public double fPLL { get; set; }
        /// <summary>
        /// From Pt on, the values are integration results, with WP split into plus and minus parts.
        /// </summary>
        public double Pt { get; set; }
        public double PFt { get; set; }
        public double ITime { get; set; }
        public double WP { get; set; }
        public double WPPlus { get; set; }
        public double WPMinus { get; set; }
        public double WPsold { get; set; }
        public double WPsoldPlus { get; set; }
        public double WPsoldMinus { get; set; }
        public double q { get; set; }
        public double WS { get; set; }
        public double WQ { get; set; }
    }
}
