// Stand-in for MelviRix.LibPQAnalyzerProxy (the proxy to the maker's native signal-processing library):
// the parameter types its callers use.
namespace MelviRix.LibPQAnalyzerProxy
{
    public enum HARMONIC_CAL_MODE
    {
        HOLDON,
        INTERPOLAT,
        INTERPOLAT_LINE
    }

    public enum CYCLE_MODE
    {
        NORMAL,
        IEC
    }

    public enum BandType
    {
        LowPass,
        HighPass,
        BandPass
    }

    /// <summary>
    /// Analysis attributes of CalcHarmonic/CalcHarmonicOnly.
    /// </summary>
    public struct DATA_ATTR_C
    {
        public uint samp_rate;
        public uint fd_frq_max;
        public double fd_dev_lmt;
        public double harmonic_cal_width;
        public int fliterBandType;
        public int fliterCutoff1;
        public int fliterCutoff2;
    }

    /// <summary>
    /// Filter states of IirFilter, kept by the caller between calls.
    /// </summary>
    public class FilterConnectInfo
    {
        public int depth;
        public double[][] w;
        public double[][] x;
    }

    /// <summary>
    /// Filter states of one flickermeter (GetPinst2), kept between calls.
    /// </summary>
    public class SFilterParam
    {
        public int freq;
        public int vol;
        public double[] m_inFilter1 = new double[4];
        public double[] m_outFilter1 = new double[4];
        public double[] m_inFilter2 = new double[4];
        public double[] m_outFilter2 = new double[4];
        public double[] m_inFilter3 = new double[4];
        public double[] m_outFilter3 = new double[4];
        public double[] m_inFilter4 = new double[4];
        public double[] m_outFilter4 = new double[4];
        public double[] m_inFilterUn = new double[4];
        public double[] m_outFilterUn = new double[4];
    }
}
