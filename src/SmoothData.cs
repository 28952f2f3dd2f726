/*
 * Keeps the smoothing history for each measurement element and each sigma group in one
 * process-wide instance. Setup sizes ElementData and SigmaData from the system's element counts
 * and builds each entry from the harmonic order limit at the same index. ElementFilterData fills
 * its per-order, 15-slot and inter-harmonic arrays with NaN at construction, but leaves its
 * high-frequency history unallocated until InitHFFilterData is called. SigmaFilterData holds
 * 15-slot histories for the sequence and unbalance values. Because every history starts as NaN,
 * slots that were never written read NaN rather than zero.
 */
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// 频谱数据
    /// </summary>
    public class SmoothData
    {
        /// <summary>
        /// Created eagerly by the static initializer and, given the private constructor, the only
        /// instance. ElementData and SigmaData stay null until Setup runs.
        /// </summary>
        private static SmoothData _instance = new SmoothData();

        public static SmoothData Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Private, so Instance is the only way to reach the shared history.
        /// </summary>
        private SmoothData() { }

        /// <summary>
        /// 按单元数据
        /// </summary>
        public ElementFilterData[] ElementData { get; set; }

        /// <summary>
        /// 按费率数据
        /// </summary>
        public SigmaFilterData[] SigmaData { get; set; }

        /// <summary>
        /// 初始化历史数据属性
        /// </summary>
        public void Setup(SystemElement systemElement, FunctionSettingDataModel functionList)
        {
            // Setup replaces both arrays, so calling it again discards all stored history.
            // ListHarmonicGroup must hold an entry for every element index; with 4 elements, for
            // example, indices 0 to 3 are read.
            ElementData = new ElementFilterData[systemElement.ElementData.Count];

            for (int i = 0; i < systemElement.ElementData.Count; i++)
            {
                ElementData[i] = new ElementFilterData(functionList.ListHarmonicGroup[i].HMaxOrder);
            }

            SigmaData = new SigmaFilterData[systemElement.SigmaElementData.Count];

            for (int i = 0; i < systemElement.SigmaElementData.Count; i++)
            {
                // Reads ListHarmonicGroup by the same index i as the element loop, so it also
                // needs an entry for every sigma index.
                SigmaData[i] = new SigmaFilterData(functionList.ListHarmonicGroup[i].HMaxOrder);
            }
        }
    }

    /// <summary>
    /// 单元频谱平滑值
    /// </summary>
    public class ElementFilterData
    {
        #region 基波电量

        /// <summary>
        /// 基波有功 
        /// </summary>
        public double LastP { get; set; }
        /// <summary>
        /// 基波无功 
        /// </summary>
        public double LastPt { get; set; }
        /// <summary>
        /// 基波有功功率 
        /// </summary>
        public double LastPF { get; set; }
        /// <summary>
        /// 基波无功功率 
        /// </summary>
        public double LastPFt { get; set; }

        #endregion

        #region 谐波电量

        /// <summary>
        /// 谐波电流有效值 
        /// </summary>
        public double[] LastI { get; set; }
        /// <summary>
        /// 谐波电流有效值 
        /// </summary>
        public double[] LastIt { get; set; }
        /// <summary>
        /// 基波电流 
        /// </summary>
        public double LastIfnd { get; set; }
        /// <summary>
        /// 基波电流 
        /// </summary>
        public double LastIfndt { get; set; }
        /// <summary>
        /// 各次谐波功率
        /// </summary>
        public double[] LastPk { get; set; }
        /// <summary>
        /// 各次谐波功率
        /// </summary>
        public double[] LastPkt { get; set; }
        /// <summary>
        /// 谐波功率 
        /// </summary>
        public double LastIPWHC { get; set; }
        /// <summary>
        /// 谐波功率 
        /// </summary>
        public double LastIPWHCt { get; set; }
        /// <summary>
        /// 谐波功率 
        /// </summary>
        public double LastIPOHC { get; set; }
        /// <summary>
        /// 谐波功率 
        /// </summary>
        public double LastIPOHCt { get; set; }
        /// <summary>
        /// 谐波含有率 
        /// </summary>
        public double LastIthd { get; set; }
        /// <summary>
        /// 谐波含有率 
        /// </summary>
        public double LastIthdt { get; set; }

        #endregion

        #region 以g表示的谐波电量

        /// <summary>
        /// 以g表示的谐波电流有效值 
        /// </summary>
        public double[] LastIg { get; set; }
        /// <summary>
        /// 以g表示的谐波电流有效值 
        /// </summary>
        public double[] LastIgt { get; set; }
        /// <summary>
        /// 以g表示的谐波子群电流有效值 
        /// </summary>
        public double[] LastIsg { get; set; }

        /// <summary>
        /// 以g表示的谐波子群电流有效值 
        /// </summary>
        public double[] LastIsgt { get; set; }
        /// <summary>
        /// 以g表示的谐波间谐波中心子群电流有效值 
        /// </summary>
        public double[] LastIig { get; set; }
        /// <summary>
        /// 以g表示的谐波间谐波中心子群电流有效值 
        /// </summary>
        public double[] LastIigt { get; set; }

        /// <summary>
        /// 以g表示的谐波间谐波中心子群电流有效值 
        /// </summary>
        public double[] LastIisg { get; set; }

        /// <summary>
        /// 以g表示的谐波间谐波中心子群电流有效值 
        /// </summary>
        public double[] LastIisgt { get; set; }

        /// <summary>
        /// 以g表示的谐波含有率 
        /// </summary>
        public double LastIthdg { get; set; }
        /// <summary>
        /// 以g表示的谐波含有率 
        /// </summary>
        public double LastIthdgt { get; set; }
        /// <summary>
        /// 以g表示的谐波含有率 
        /// </summary>
        public double LastIthdsg { get; set; }
        /// <summary>
        /// 以g表示的谐波含有率 
        /// </summary>
        public double LastIthdsgt { get; set; }

        #endregion

        #region 特征和惯存谐波
        /// <summary>
        /// 存储1、3、5谐波电压的总谐波失真(THD),总谐波失真(THD) 
        /// </summary>
        public double[][] Ut3s { get; set; }
        /// <summary>
        /// 存储1、3、5谐波电压的总谐波失真(THD),总谐波失真(THD) 
        /// </summary>
        public double[] Ufndt3s { get; set; }
        /// <summary>
        /// 存储1、3、5谐波电压的总谐波失真(THD),总谐波失真(THD) 
        /// </summary>
        public double[] Uthdt3s { get; set; }
        /// <summary>
        /// 以g表示的特征次谐波分量 
        /// </summary>
        public double[][] Ugt3s { get; set; }
        /// <summary>
        /// 以g表示的特征次谐波分量 
        /// </summary>
        public double[][] Usgt3s { get; set; }
        /// <summary>
        /// 以g表示的惯存间谐波分量 
        /// </summary>
        public double[][] Uigt3s { get; set; }
        /// <summary>
        /// 以g表示的惯存间谐波分量 
        /// </summary>
        public double[][] Uisgt3s { get; set; }
        /// <summary>
        /// 以g表示的特征次谐波含有率 
        /// </summary>
        public double[] Uthdgt3s { get; set; }
        /// <summary>
        /// 以g表示的特征次谐波含有率 
        /// </summary>
        public double[] Uthdsgt3s { get; set; }
        /// <summary>
        /// 以g表示的间谐波电压 
        /// </summary>
        public double[][] Ui5t { get; set; }
        #endregion

        #region 谐波分析

        /// <summary>
        /// 存储最近频谱 二次谐波值 
        /// </summary>
        public double[][] UHFt3s { get; set; }

        /// <summary>
        /// 存储最近频谱 0-2k归一化谐波总量 
        /// </summary>
        public double[] UHFfndt { get; set; }

        /// <summary>
        /// 存储最近频谱 0-9k归一化谐波总量 
        /// </summary>
        public double[] UHFtotalt { get; set; }

        /// <summary>
        /// 存储最近频谱 0-2k归一化谐波总量 
        /// </summary>
        public double LastIHFfnd { get; set; }

        /// <summary>
        /// 存储最近频谱 0-2k归一化谐波总量 
        /// </summary>
        public double LastIHFfndt { get; set; }

        /// <summary>
        /// 存储最近频谱 0-9k归一化谐波总量 
        /// </summary>
        public double LastIHFtotal { get; set; }

        /// <summary>
        /// 存储最近频谱 0-9k归一化谐波总量 
        /// </summary>
        public double LastIHFtotalt { get; set; }

        #endregion

        #region 谐波分析按HarmIndex

        /// <summary>
        /// 存储最近频谱 间谐波值 
        /// </summary>
        public double[] LastIHF { get; set; }
        /// <summary>
        /// 存储最近频谱 二次谐波值 
        /// </summary>
        public double[] LastIHFt { get; set; }
        /// <summary>
        /// 存储最近频谱 间谐波统计值 
        /// </summary>
        public double[] LastIi5 { get; set; }
        /// <summary>
        /// 存储最近频谱 间谐波统计值 
        /// </summary>
        public double[] LastIi5t { get; set; }
        #endregion

        // 带间谐波谐波计算点
        private int inter5HzCnt = CommonParams.Inter5HzCnt;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="harmTimes"></param>
        public ElementFilterData(int harmTimes)
        {
            // The scalar fundamental, power and distortion values start as NaN.
            LastP = double.NaN;
            LastPt = double.NaN;
            LastPF = double.NaN;
            LastPFt = double.NaN;
            LastIfnd = double.NaN;
            LastIfndt = double.NaN;
            LastIPWHC = double.NaN;
            LastIPWHCt = double.NaN;
            LastIPOHC = double.NaN;
            LastIPOHCt = double.NaN;
            LastIthd = double.NaN;
            LastIthdt = double.NaN;
            // Per-order arrays get one slot per order up to harmTimes. A harmTimes of 0 gives
            // empty arrays, and a negative value makes the allocation throw.
            LastI = new double[harmTimes];
            LastIt = new double[harmTimes];
            LastPk = new double[harmTimes];
            LastPkt = new double[harmTimes];

            // The NaN fill is needed because new double arrays start at 0, which would look the
            // same as a real zero reading.
            for (int i = 0; i < harmTimes; i++)
            {
                LastI[i] = double.NaN;
                LastIt[i] = double.NaN;
                LastPk[i] = double.NaN;
                LastPkt[i] = double.NaN;
            }

            // A fixed 15-slot history whose length does not depend on harmTimes.
            Ufndt3s = new double[15];

            for (int i = 0; i < 15; i++)
            {
                Ufndt3s[i] = double.NaN;
            }

            // A jagged array of harmTimes rows with 15 slots each. For harmTimes 50 that is 50
            // rows and 750 NaN values.
            Ut3s = new double[harmTimes][];

            for (int i = 0; i < harmTimes; i++)
            {
                Ut3s[i] = new double[15];
                for (int j = 0; j < 15; j++)
                {
                    Ut3s[i][j] = double.NaN;
                }
            }

            Uthdt3s = new double[15];

            for (int i = 0; i < 15; i++)
            {
                Uthdt3s[i] = double.NaN;
            }


            // The g-based arrays share the length harmTimes with LastI, so the same order index
            // addresses every one of them.
            LastIg = new double[harmTimes];
            LastIgt = new double[harmTimes];
            LastIsg = new double[harmTimes];
            LastIsgt = new double[harmTimes];
            LastIig = new double[harmTimes];
            LastIigt = new double[harmTimes];
            LastIisg = new double[harmTimes];
            LastIisgt = new double[harmTimes];

            for (int i = 0; i < harmTimes; i++)
            {
                LastIg[i] = double.NaN;
                LastIgt[i] = double.NaN;
                LastIsg[i] = double.NaN;
                LastIsgt[i] = double.NaN;
                LastIig[i] = double.NaN;
                LastIigt[i] = double.NaN;
                LastIisg[i] = double.NaN;
                LastIisgt[i] = double.NaN;
            }

            // The g-based distortion scalars start as NaN like the plain ones.
            LastIthdg = double.NaN;
            LastIthdgt = double.NaN;
            LastIthdsg = double.NaN;
            LastIthdsgt = double.NaN;

            // Four jagged histories are built in one loop, each harmTimes rows by 15 slots, all
            // NaN.
            Ugt3s = new double[harmTimes][];
            Usgt3s = new double[harmTimes][];
            Uigt3s = new double[harmTimes][];
            Uisgt3s = new double[harmTimes][];

            for (int i = 0; i < harmTimes; i++)
            {
                Ugt3s[i] = new double[15];
                Usgt3s[i] = new double[15];
                Uigt3s[i] = new double[15];
                Uisgt3s[i] = new double[15];

                for (int j = 0; j < 15; j++)
                {
                    Ugt3s[i][j] = double.NaN;
                    Usgt3s[i][j] = double.NaN;
                    Uigt3s[i][j] = double.NaN;
                    Uisgt3s[i][j] = double.NaN;
                }
            }

            // Distortion histories for the g-based values, 15 slots each like Uthdt3s.
            Uthdgt3s = new double[15];
            Uthdsgt3s = new double[15];

            for (int i = 0; i < 15; i++)
            {
                Uthdgt3s[i] = double.NaN;
                Uthdsgt3s[i] = double.NaN;
            }
            // The inter-harmonic arrays are sized by inter5HzCnt, not harmTimes. The field
            // initializer has already run before this body, so inter5HzCnt holds
            // CommonParams.Inter5HzCnt here.
            LastIi5 = new double[inter5HzCnt];
            LastIi5t = new double[inter5HzCnt];

            // Ui5t has one 15-slot row per inter-harmonic point, matching LastIi5 in count.
            Ui5t = new double[inter5HzCnt][];

            // A single loop fills the rows and both flat inter-harmonic arrays, which works
            // because all three share the inter5HzCnt length.
            for (int i = 0; i < inter5HzCnt; i++)
            {
                Ui5t[i] = new double[15];
                LastIi5[i] = double.NaN;
                LastIi5t[i] = double.NaN;

                for (int j = 0; j < 15; j++)
                {
                    Ui5t[i][j] = double.NaN;
                }
            }
        }

        /// <summary>
        /// 初始化带间谐波相关数据
        /// </summary>
        public void InitInterHarmData(int harmTimes, int interTimes)
        {
        }

        /// <summary>
        /// 初始化高频滤波相关数据
        /// </summary>
        public void InitHFFilterData(int hfCnt)
        {
            // The high-frequency history is allocated only here, not in the constructor. Before
            // this call these arrays are null and the four HF scalars are 0. Calling it again
            // replaces the arrays and resets the scalars to NaN, dropping earlier values.
            LastIHF = new double[hfCnt];
            LastIHFt = new double[hfCnt];

            for (int i = 0; i < hfCnt; i++)
            {
                LastIHF[i] = double.NaN;
                LastIHFt[i] = double.NaN;
            }

            // One 15-slot row per high-frequency point. With hfCnt 0 the per-point arrays are
            // empty, but UHFfndt and UHFtotalt still get 15 slots.
            UHFt3s = new double[hfCnt][];

            for (int i = 0; i < hfCnt; i++)
            {
                UHFt3s[i] = new double[15];

                for (int j = 0; j < 15; j++)
                {
                    UHFt3s[i][j] = double.NaN;
                }
            }

            LastIHFfnd = double.NaN;
            LastIHFfndt = double.NaN;
            LastIHFtotal = double.NaN;
            LastIHFtotalt = double.NaN;

            UHFfndt = new double[15];
            UHFtotalt = new double[15];

            for (int i = 0; i < 15; i++)
            {
                UHFfndt[i] = double.NaN;
                UHFtotalt[i] = double.NaN;
            }
        }
    }

    /// <summary>
    /// 各路系统历史数据
    /// </summary>
    public class SigmaFilterData
    {
        /// <summary>
        /// 存储上一次(1,3,5,15)三秒统计周期值
        /// </summary>
        public double[] Uunbt3s { get; set; }

        /// <summary>
        /// 存储上一次(1,3,5,15)三秒统计周期值
        /// </summary>
        public double[] Upst3s { get; set; }

        /// <summary>
        /// 存储上一次(1,3,5,15)三秒统计周期值
        /// </summary>
        public double[] Unst3s { get; set; }

        /// <summary>
        /// 存储上一次(1,3,5,15)三秒统计周期值
        /// </summary>
        public double[] Uzst3s { get; set; }

        /// <summary>
        /// All four histories are fixed at 15 slots and start as NaN, the same slot count the
        /// element 3-second arrays use.
        /// </summary>
        public SigmaFilterData(int harmTimes)
        {
            Uunbt3s = new double[15];
            Upst3s = new double[15];
            Unst3s = new double[15];
            Uzst3s = new double[15];

            for (int i = 0; i < 15; i++)
            {
                Uunbt3s[i] = double.NaN;
                Upst3s[i] = double.NaN;
                Unst3s[i] = double.NaN;
                Uzst3s[i] = double.NaN;
            }
        }
    }
}
