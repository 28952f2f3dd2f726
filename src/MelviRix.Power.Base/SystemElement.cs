/*
 * Measurement configuration. Elements pair a voltage channel with a current channel and carry
 * ranges. SigmaElements group elements starting at EAIndex, and ETAElement holds a power range.
 * The Get accessors index the lists directly, so an index out of range throws
 * ArgumentOutOfRangeException. The static helpers build display labels from zero-based indices.
 */
using System.Collections.Generic;

namespace MelviRix.Power.Base
{
    /// <summary>
    /// 系统设定: 输入元素和求和组
    /// </summary>
    public class SystemElement
    {
        public List<Element> ElementData { get; set; } = new List<Element>();

        public List<SigmaElement> SigmaElementData { get; set; } = new List<SigmaElement>();

        public Element GetElement(int index)
        {
            return ElementData[index];
        }

        public SigmaElement GetSigmaElement(int index)
        {
            return SigmaElementData[index];
        }

        public static string GetETAElementName(int index)
        {
            // Index 0 gives "η1".
            return "η" + (index + 1);
        }

        public static string GetSigmaElementName(int index)
        {
            // Index 0 gives "ΣA" and 1 gives "ΣB". Indices above 25 run past 'Z'.
            return "Σ" + (char)('A' + index);
        }

        public static string GetSigmaElementNo(int index)
        {
            // Letter only: 2 gives "C".
            return ((char)('A' + index)).ToString();
        }
    }

    /// <summary>
    /// 输入元素: 电压通道和电流通道
    /// </summary>
    public class Element
    {
        /// <summary>
        /// Stays false until CheckElement runs. IsElementValid reports only the result of the last
        /// check.
        /// </summary>
        private bool isValid;

        public int U_ChIndex { get; set; }

        public int I_ChIndex { get; set; }

        public double U_Range { get; set; }

        public double I_Range { get; set; }

        public double P_Range { get; set; }

        /// <summary>
        /// 两个通道都在数据中时元素有效
        /// </summary>
        public void CheckElement(int tagNum)
        {
            // Indices follow the FilterDataModel channel order. With tagNum 6, channels 4/5 are
            // valid, but a channel index of 6 is not.
            isValid = U_ChIndex >= 0 && U_ChIndex < tagNum && I_ChIndex >= 0 && I_ChIndex < tagNum;
        }

        public bool IsElementValid()
        {
            return isValid;
        }
    }

    /// <summary>
    /// 求和组: 从 EAIndex 起的 1 至 3 个元素
    /// </summary>
    public class SigmaElement
    {
        public int EAIndex { get; set; }

        public int Wiring { get; set; }

        public double URange { get; set; }

        public double IRange { get; set; }

        public double PRange { get; set; }

        public bool IsElementValid()
        {
            // Checks only that EAIndex is not negative and Wiring is positive. It does not check
            // that the grouped elements exist.
            return EAIndex >= 0 && Wiring > 0;
        }
    }

    /// <summary>
    /// 效率元素
    /// </summary>
    public class ETAElement
    {
        public double PRange { get; set; }
    }
}
