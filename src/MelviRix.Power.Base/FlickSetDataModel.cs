using System.Collections.Generic;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 闪变设定
    /// </summary>
    public class FlickSetDataModel
    {
        /// <summary>
        /// 短时闪变时间 (min)
        /// </summary>
        public int ShortFlickTime { get; set; }

        /// <summary>
        /// 长时闪变的短时闪变个数
        /// </summary>
        public int LongFlickCount { get; set; }

        /// <summary>
        /// Tmax (%)
        /// </summary>
        public double Tmax { get; set; }

        /// <summary>
        /// Dmin (%)
        /// </summary>
        public double Dmin { get; set; }

        public List<VirtualFlickTestModel> VirtualFlickTestList { get; set; } = new List<VirtualFlickTestModel>();
    }

    /// <summary>
    /// 虚拟电网 (点源) 设定
    /// </summary>
    public class VirtualFlickTestModel
    {
        public double RatedU { get; set; }

        public double? Rfic { get; set; }

        public double? Xfic { get; set; }

        public double? SkSnRate { get; set; }
    }
}
