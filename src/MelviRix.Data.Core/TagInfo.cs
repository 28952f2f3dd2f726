/*
 * Describes individual result values and how their status is reported. TagInfo carries the
 * metadata for one value. IDataProvider is the caller's callback that receives a DataStatus per
 * tag index, and UnitText supplies the unit strings.
 */
namespace MelviRix.Data.Core
{
    /// <summary>
    /// 一个结果值的说明
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// Position of the value in the result sequence. TagInfoHelper.MakeTagInfo assigns it from
        /// a running counter.
        /// </summary>
        public int Index { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Type code, for example MeasureDataType.F32 = 4.
        /// </summary>
        public byte Type { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public bool Flag { get; set; }
    }

    /// <summary>
    /// 由库的调用者实现, 接收每个值的状态
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// tagIndex is the same running counter that TagDataHelper advances once per value written
        /// into the buffer.
        /// </summary>
        void SetDataStatus(int tagIndex, DataStatus status);
    }

    public enum DataStatus
    {
        /// <summary>
        /// Normal is 0, so it is the default value of a DataStatus.
        /// </summary>
        Normal,
        Ok,
        Invalid,
        Nan,
        NotAvailable,
        Overrange,
        RangeOver,
        ValueOutOfRange,
        ElementOver,
        RangeUPkPlus,
        RangeUPkMinus,
        RangeIPkPlus,
        RangeIPkMinus
    }

    public static class UnitText
    {
        public const string Volt = "V";
        public const string Ampere = "A";
        public const string Watt = "W";
        public const string VA = "VA";
        public const string Var = "var";
        public const string Degree = "°";
        public const string Hertz = "Hz";
        public const string Second = "s";
        public const string WattHr = "Wh";
        public const string AmpHr = "Ah";
        public const string VAhr = "VAh";
        public const string Varhr = "varh";
    }
}
