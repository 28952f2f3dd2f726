/*
 * Shared enumerations for settings and states. Several enums give more than one name to the same
 * number, so code that receives such a value cannot tell which alias was meant. ToString returns
 * just one of the names.
 */
namespace MelviRix.Power.Base
{
    /// <summary>
    /// 积分状态
    /// </summary>
    public enum IntegrateStatus
    {
        STOP,
        START,
        CONTINUE,
        REPEAT,
        DONE,
        RESET,
        OVERLOAD
    }

    /// <summary>
    /// 均值方式 (MonitorSetModel.AvgType)
    /// </summary>
    public enum AverageTypes
    {
        /// <summary>
        /// None and AVERAGE_NONE are both 0. The values 0, 1 and 2 match MonitorSetModel.AvgType,
        /// so an int casts directly.
        /// </summary>
        None = 0,
        AVERAGE_NONE = 0,
        Expon = 1,
        Line = 2
    }

    /// <summary>
    /// 接线方式 (SigmaElement.Wiring)
    /// </summary>
    public enum WiringType
    {
        /// <summary>
        /// Numbering starts at 2. The example's value 4 is PH3W3Wire, and
        /// SigmaElement.IsElementValid accepts any positive number, named or not.
        /// </summary>
        PH1W3Wire = 2,
        PH3W4Wire = 3,
        PH3W3Wire = 4
    }

    /// <summary>
    /// THD 的基准 (HarmonicGroupDataModel.ThdFunction)
    /// </summary>
    public enum HarmonicHdfCalcMode
    {
        /// <summary>
        /// Each of 0, 1 and 2 has three names. They match ThdFunction (0 total, 1 fundamental, 2
        /// rated), and the example uses 1.
        /// </summary>
        Total = 0,
        IeOveral = 0,
        WrtAmplitude = 0,
        Fundamental = 1,
        IeFnd = 1,
        WrtPercent = 1,
        Rated = 2,
        IeRange = 2,
        WrtFundamental = 2
    }

    /// <summary>
    /// IEC 模式的标称频率 (AnalyzeParam.IecMode)
    /// </summary>
    public enum IECFreqModes
    {
        /// <summary>
        /// The values equal the nominal frequency in Hz. Auto lets CalcCycleInfo choose from the
        /// measured frequency.
        /// </summary>
        Auto = 0,
        Hz50 = 50,
        Hz60 = 60
    }

    /// <summary>
    /// FilterDataModel 的数据种类
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// FilterDataModel accepts a FilterType but does not use it when looking up data.
        /// </summary>
        VOLTAGE,
        WIRING,
        HARMONIC,
        HF,
        Frequency,
        V1,
        fundWave,
        Original
    }

    /// <summary>
    /// 开关试验状态
    /// </summary>
    public enum SwitchStatus
    {
        none,
        stop,
        ready,
        pause,
        start,
        run,
        /// <summary>
        /// SEARCH_START is the same value as start, and SEARCH_STOP is the same as run.
        /// </summary>
        SEARCH_START = start,
        SEARCH_STOP = run
    }
}
