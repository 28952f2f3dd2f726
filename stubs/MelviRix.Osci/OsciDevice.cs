// Stand-in for MelviRix.Osci, the acquisition device's types: only what AutoRangeDataModel uses.
using System.Collections.Generic;

namespace MelviRix.Osci
{
    public enum OsciDeviceType
    {
        PA2200,
        PA4000DSP
    }

    /// <summary>
    /// Input ranges in thousandths: (int)range / 1000.0 is the range.
    /// </summary>
    public enum RangeType
    {
        Off = 0,
        R100 = 100,
        R200 = 200,
        R500 = 500,
        R1000 = 1000,
        R2000 = 2000,
        R5000 = 5000,
        R10000 = 10000,
        R20000 = 20000,
        R50000 = 50000,
        R100000 = 100000,
        R200000 = 200000,
        R500000 = 500000,
        R1000000 = 1000000,
        R2000000 = 2000000
    }

    public class OsciChannel
    {
        public int ChNo { get; set; }

        public int SubChNo { get; set; }

        public RangeType Range { get; set; }

        public bool ABModeOn { get; set; }

        /// <summary>
        /// Scaling factor of the input (sensor ratio).
        /// </summary>
        public double A { get; set; }
    }

    public class OsciDevice
    {
        public List<OsciChannel> Channels { get; set; } = new List<OsciChannel>();
    }
}
