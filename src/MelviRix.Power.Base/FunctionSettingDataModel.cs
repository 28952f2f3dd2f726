/*
 * Function settings with one harmonic group per element. The example adds one group for each
 * element, in element order. Group fields are plain properties with no validation.
 */
using System.Collections.ObjectModel;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 功能设定: 每个元素一个谐波组
    /// </summary>
    public class FunctionSettingDataModel
    {
        /// <summary>
        /// ObservableCollection raises change notifications when groups are added or removed.
        /// </summary>
        public ObservableCollection<HarmonicGroupDataModel> ListHarmonicGroup { get; set; } = new ObservableCollection<HarmonicGroupDataModel>();
    }

    /// <summary>
    /// 谐波设定
    /// </summary>
    public class HarmonicGroupDataModel
    {
        public int HMaxOrder { get; set; }

        /// <summary>
        /// 0 总, 1 基波, 2 额定值
        /// </summary>
        public int ThdFunction { get; set; }

        public int Synchronization { get; set; }

        public bool IsCalcHarm { get; set; }

        public int IPWHCStart { get; set; }

        public int IPWHCEnd { get; set; }

        public int IPOHCStart { get; set; }

        public int IPOHCEnd { get; set; }
    }
}
