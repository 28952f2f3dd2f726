/*
 * Computes flicker values from a voltage channel: short-term Pst, long-term Plt, the largest
 * instantaneous value, and the relative voltage change figures Dc, Dmax and time at or above the
 * Tmax limit. Setup fixes decimation and buffer sizes and must run before CalcFlickInst. Each
 * CalcFlickInst call reads samples, either directly from the filter model or synthesized from two
 * channels with the Rfic and Xfic of a virtual test. It first only feeds the native filters
 * through KeepFilter until enough samples have passed, then collects one-second blocks. Every full
 * block yields instantaneous flicker and per-cycle RMS checks; a full short-term interval yields
 * Pst, and every LongFlickCount Pst values give Plt. SetPause shares a lock with CalcFlickInst and
 * stops output while the filters keep being fed.
 */
using MelviRix.Log;
using MelviRix.Power.Base;
using MelviRix.LibPQAnalyzerProxy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// 闪变计算
    /// </summary>
    public class Flicker
    {
        /// <summary>
        /// Invoked synchronously inside CalcFlickInst each time a block of dataNumPerCyc samples
        /// completes, before that block's voltage change and Pinst calculations run.
        /// </summary>
        public Action FlickerTimerTickEvent;

        /// <summary>
        /// 闪变计算暂存
        /// </summary>
        double[] flickBuffer = null;

        /// <summary>
        /// P0正弦波计算暂存
        /// </summary>
        double[] freqFlickBuffer = null;

        /// <summary>
        /// 暂存判电压变动等级的参数R 和 有效值RMs
        /// </summary>
        double[] DParamBuffer = null;
        
        /// <summary>
        /// FPst数据缓存
        /// </summary>
        double[] fpstData;

        /// <summary>
        /// 进行初始化的需要的点数
        /// </summary>
        int dataNumOfInit;

        /// <summary>
        /// 闪变短时计算需要的点数
        /// </summary>
        int dataNumPerPst;

        /// <summary>
        /// 计算闪变P0参数进行正余弦判断的点数
        /// 这个点数就是采样率，用于判断暂态过程的波形 所以，若是10K频率，就取10K数据
        /// </summary>
        int dataNumPerCyc;

        /// <summary>
        /// 当前已计算的数据点数
        /// </summary>
        int flickDataLength;

        /// <summary>
        /// 记录已计算的内部循环滤波器的点数
        /// 当此点数达到dataNumPerCyc后，便要计算该时间段内的频率
        /// </summary>
        int calcedDataNum;
        
        /// <summary>
        /// 初始化计算时,计算点数
        /// </summary>
        int InitDataCnt;

        /// <summary>
        /// 瞬时闪变集合
        /// </summary>
        List<double> instFlickList = null;

        /// <summary>
        /// 短时闪变短片数
        /// </summary>
        int shortFlickTime = 10;

        /// <summary>
        /// 长时闪变间的短时闪变个数
        /// </summary>
        int longFlickTimes = 12;

        /// <summary>
        /// 进行初始化时使用
        /// </summary>
        bool firstCalc = true;

        ///极端情况出现NaN 引发产生的值NaN的情况
        double preInstFlickValue = double.NaN;

        /// <summary>
        /// The previous-value fields hold the last Pst, Plt, PinstMax, Dc, Dmax and Tdt33 from an
        /// interval whose Pst was valid. CalcFlickInst returns them instead of NaN between
        /// intervals, so a result stays visible until the next one replaces it.
        /// </summary>
        double preLongFlickValue = double.NaN;

        double prePinstMax = double.NaN;

        double preDc = double.NaN;

        double preDmax = double.NaN;

        double preDt33 = double.NaN;

        /// <summary>
        /// 注意，virIndex需要在设置点源数据前赋值
        /// </summary>
        int virIndex = -1;


        /// <summary>
        /// Selects CreateVirtualData instead of GetData as the sample source in CalcFlickInst.
        /// </summary>
        bool isVirtual = false;

        /// <summary>
        /// Divisor for RMS differences in CalcDParaOnTime, so Dc, Dmax and the tmax test are
        /// fractions of this voltage.
        /// </summary>
        double ratedU = 220.0;

        /// <summary>
        /// Decimation factor: only every stepNum-th raw sample is read, and startNo and dataNum
        /// move by stepNum raw samples per value used.
        /// </summary>
        int stepNum = 1;

        /// <summary>
        /// 原始的数据的频率
        /// </summary>
        const int baseSampleRate = 10000;

        /// <summary>
        /// 当前波形文件的频率
        /// </summary>
        int sampleRate;

        /// <summary>
        /// 是否可以计算闪变件
        /// </summary>
        bool canCalcFlick = true;

        /// <summary>
        /// Used for every data and cutoff read. Setup takes the sample interval from its own
        /// filterData argument and does not replace this field.
        /// </summary>
        FilterDataModel filterData = FilterDataModel.Instance;

        /// <summary>
        /// Supplies interval lengths, limits and the virtual test list. It is assigned in Setup,
        /// together with all buffers, which is why Setup has to come first.
        /// </summary>
        FlickSetDataModel flickSet;

        /**
         * 判断电压变动等级的参数R
         */
        double tmax = double.NaN;
        /// <summary>
        /// Both limits are stored as fractions, so a setting of 3 becomes 0.03. tmax is the
        /// threshold for counting time in CalcDParaOnTime; dmin is the band within which the RMS
        /// counts as steady.
        /// </summary>
        double dmin = double.NaN;

        /// <summary>
        /// Filter arguments passed to every GetPinst2 call; freq and vol are refreshed in Setup.
        /// </summary>
        SFilterParam sParam;



        /// <summary>
        /// Read and written only under lockObject. While true, CalcFlickInst keeps feeding the
        /// filters but produces no results.
        /// </summary>
        bool isPause;



        object lockObject = new object();

        /// <summary>
        /// isSteady tells whether the per-cycle RMS is currently inside the dmin band. This and the
        /// state fields below keep their values across calls, so voltage change tracking runs
        /// continuously over blocks.
        /// </summary>
        bool isSteady, isFirstZero;

        /// <summary>
        /// Rolling window of recent per-cycle RMS values, NaN where not yet filled; Setup sets its
        /// size.
        /// </summary>
        List<double> tmpRms = new List<double>();

        /// <summary>
        /// State for CalcDParaOnTime. tmpSteady is the reference RMS; tmpDc and tmpDmax are the
        /// largest relative deviations. tmpTimes33 counts samples at or above tmax since the last
        /// steady state, and maxTimes33 is the longest such run. firstDc stays zero until the first
        /// steady state is found.
        /// </summary>
        double tmpTimes, tmpSteady, tmpDc, firstDc, tmpDmax, tmpTimes33, maxTimes33;

        /// <summary>
        /// Frequency-filtered samples after the last complete cycle, put in front of the next block
        /// so no cycle is split between calls.
        /// </summary>
        List<double> rFreqList = new List<double>();

        /// <summary>
        /// The matching leftover voltage samples, kept aligned with rFreqList.
        /// </summary>
        List<double> rList = new List<double>();

        /// <summary>
        /// Cutoff for the current channel, refreshed at the start of each CalcFlickInst and used to
        /// estimate the filter delay during cycle detection.
        /// </summary>
        double cutOff;



        /// <summary>
        /// 闪变计算对象
        /// </summary>
        public Flicker() {
            flickBuffer = null;
            freqFlickBuffer = null;
            DParamBuffer = null;

            instFlickList = null;

            shortFlickTime = 10;
            longFlickTimes = 12;
            stepNum = 1;
            firstCalc = true;

            preInstFlickValue = double.NaN;
            preLongFlickValue = double.NaN;
            prePinstMax = double.NaN;
            preDc = double.NaN;
            preDmax = double.NaN;
            preDt33 = double.NaN;
            
            this.sParam = new SFilterParam();
        }

        /// <summary>
        /// 设置闪变计算初值
        /// </summary>
        /// <param name="isVirtual">是否为虚拟计算</param>
        /// <param name="virtualIndex">如为虚拟计算需指定'点源名称'的索引</param>
        public void Setup(FilterDataModel filterData, FlickSetDataModel flickSet, int freq = 0, int vol = 1, bool isVirtual = false, int virtualIndex = -1, double ratedU = 220.0) {

            this.isVirtual = isVirtual;

            this.virIndex = virtualIndex;

            // A non-virtual calculation ignores virtualIndex.
            if (isVirtual == false) {
                this.virIndex = -1;
            }

            this.flickSet = flickSet;

            ///用于闪变的额定电压
            this.ratedU = ratedU;

            // Sample rate in Hz from an interval in seconds, e.g. 0.00005 s gives 20000.
            sampleRate = (int)System.Math.Round(1.0 / filterData.Interval);

            #region stepnum计算
            //比如10K->只取一个数据 20K-> 取2个数据， 40K-> 取4个数据
            //如果低于10K则不计算闪变
            if (sampleRate >= baseSampleRate) {
                // Integer division: 20000 Hz gives stepNum 2, and 25000 Hz also gives 2. The rate
                // used afterwards is 10000 Hz in both cases.
                stepNum = sampleRate / baseSampleRate;
                sampleRate = baseSampleRate;
                canCalcFlick = true;
            } else {
                stepNum = 1;

                // Below 10000 Hz nothing is computed, and CalcFlickInst returns only the previous
                // values, which stay NaN.
                canCalcFlick = false;
            }
            #endregion

            dataNumOfInit = sampleRate * CommonParams.FlickerInitTime;

            // Samples in one short-term interval. With ShortFlickTime 10 at 10000 Hz this is 10000
            // × 10 × 60 = 6000000.
            dataNumPerPst = sampleRate * this.flickSet.ShortFlickTime * 60;

            // One second of decimated samples, the block size for Pinst and voltage change
            // processing. dataNumPerPst is a whole multiple of it.
            dataNumPerCyc = sampleRate;

            flickBuffer = new double[dataNumPerCyc];
            freqFlickBuffer = new double[dataNumPerCyc];
            DParamBuffer = new double[dataNumPerCyc];
            fpstData = new double[dataNumPerPst];
            flickDataLength = 0;

            instFlickList = new List<double>();

            longFlickTimes = this.flickSet.LongFlickCount;
            shortFlickTime = this.flickSet.ShortFlickTime;

            tmax = flickSet.Tmax / 100.0;
            dmin = flickSet.Dmin / 100.0;

            // The native analyzer is initialized for the grid frequency and nominal voltage before
            // any sample is filtered.
            PQAnalyzerProxy.InitFlick(freq, vol);

            sParam.freq = freq;

            sParam.vol = vol;

            // Resetting firstCalc makes the next CalcFlickInst go through the warm-up path again.
            firstCalc = true;
            preInstFlickValue = double.NaN;
            preLongFlickValue = double.NaN;
            prePinstMax = double.NaN;
            preDc = double.NaN;
            preDmax = double.NaN;
            preDt33 = double.NaN;

            tmpRms = new List<double>();
            var tempCount = 100;
            // The RMS window holds 100 entries, or 120 when freq is 60. All entries start as NaN,
            // so the window is judged only once every entry has been filled.
            if (freq == 60) {
                tempCount = 120;
            }
            for (int i = 0; i < tempCount; i++) {
                tmpRms.Add(double.NaN);
            }
        }

        /// <summary>
        /// 计算闪变
        /// </summary>
        /// <param name="chNo">通道号</param>
        /// <param name="startNo">开始计算的数据索引</param>
        /// <param name="dataNum">本次计算的数据长度</param>
        /// <param name="vol">电网标称</param>
        /// <param name="freq">电网频率</param>
        public void CalcFlickInst(int chNo, long startNo, int dataNum, int vol, int freq, out double pinstMax, out double instFlick, out double longFlick, out double dc, out double dmax, out double dTdt33, out List<double> pinstList, out bool isPinstUpdated, out bool isFlickUpdated) {
            // Outputs default to no new value; NaN defaults are replaced by the previous values at
            // the end.
            isPinstUpdated = false;
            isFlickUpdated = false;
            pinstMax = double.NaN;
            instFlick = double.NaN;
            longFlick = double.NaN;
            dTdt33 = double.NaN;
            dc = double.NaN;
            dmax = double.NaN;
            pinstList = new List<double>();

            try {

                /// 根据通道分配频率的截至滤波值
                cutOff = this.filterData.GetCutoff(FilterType.Frequency, chNo);

                // Pause is read once under the lock. A pause during the first warm-up also
                // restarts the warm-up count.
                bool virIsPause = false;
                #region 上锁，判断false 并修改InidDataCnt
                lock (this.lockObject) {
                    if (isPause) {
                        virIsPause = true;

                        if (firstCalc) {
                            InitDataCnt = 0;
                        }
                    }
                }
                #endregion

                #region 内部循环滤波器初始化计算
                // Warm-up path, taken until KeepFilter reports enough samples and again on every
                // call while paused, so the filters see no gap. If GetData returns the whole
                // requested range, dataNum ends at or below zero and the main path is skipped for
                // this call.
                if ((firstCalc || virIsPause) && canCalcFlick) {
                    List<double> dataList = new List<double>(), freqDataList = new List<double>();

                    if (isVirtual) {
                        //虚拟的闪变
                        CreateVirtualData(chNo, startNo, dataNum, vol, freq, out dataList, out freqDataList);
                    } else {
                        //真实的闪变
                        GetData(chNo, startNo, dataNum, out dataList, out freqDataList);
                    }

                    if (KeepFilter(dataList, ref startNo, ref dataNum)) {
                        // Counters restart so the first short-term interval begins with the first
                        // sample after warm-up.
                        firstCalc = false;

                        flickDataLength = 0;
                        calcedDataNum = 0;
                    }
                }
                #endregion

                // Main path. virIsPause keeps it off while paused, even though the warm-up block
                // has just cleared firstCalc.
                if (canCalcFlick && !firstCalc && dataNum > 0 && virIsPause == false) {
                    List<double> dataList = new List<double>(), freqDataList = new List<double>();

                    if (isVirtual) {
                        //虚拟的闪变
                        CreateVirtualData(chNo, startNo, dataNum, vol, freq, out dataList, out freqDataList);
                    } else {
                        //真实的闪变
                        GetData(chNo, startNo, dataNum, out dataList, out freqDataList);
                    }

                    int i;
                    // Copies samples until the one-second block or the short-term interval is
                    // full; i ends as the number of samples taken.
                    for (i = 0; i < dataList.Count; i++) {
                        if (flickDataLength >= dataNumPerPst || calcedDataNum >= dataNumPerCyc)
                            break;

                        // The same voltage sample feeds flickBuffer for Pinst and DParamBuffer for
                        // RMS change tracking.
                        flickBuffer[calcedDataNum] = dataList[i];
                        freqFlickBuffer[calcedDataNum] = freqDataList[i];
                        DParamBuffer[calcedDataNum] = dataList[i];

                        flickDataLength++;

                        calcedDataNum++;
                    }

                    #region 刷新
                    // Each value taken stands for stepNum raw samples, e.g. 10000 values at
                    // stepNum 2 advance startNo by 20000.
                    dataNum -= i * this.stepNum;
                    startNo += i * this.stepNum;
                    #endregion

                    // Both counters restart at zero together and dataNumPerPst is a multiple of
                    // dataNumPerCyc, so a block fills exactly when an interval ends. Every
                    // processed block therefore has dataNumPerCyc samples.
                    if (flickDataLength >= dataNumPerPst || calcedDataNum >= dataNumPerCyc) {
                        isPinstUpdated = true;

                        if (FlickerTimerTickEvent != null) {
                            FlickerTimerTickEvent();
                        }

                        // Voltage change tracking runs on every completed block and updates the
                        // state read when the interval ends.
                        CalcDParaOnTime(vol, freq, DParamBuffer, freqFlickBuffer, ref rFreqList, ref rList, ref isSteady, ref tmpRms, ref tmpTimes, ref tmpSteady, ref tmpDc, ref firstDc, ref tmpDmax, ref tmpTimes33, ref maxTimes33);

                        ///P0输出处理
                        #region p0计算
                        //计算闪变值
                        double r = double.NaN;
                        // GetPinst2 fills outData, which has the block's length, with
                        // instantaneous flicker for the block.
                        double[] inData = flickBuffer.ToArray();
                        double[] outData = new double[inData.Length];
                        PQAnalyzerProxy.GetPinst2(inData, (uint)inData.Length, outData,
                                sParam.freq, sParam.vol,
                                sParam.m_inFilter1, sParam.m_outFilter1,
                                sParam.m_inFilter2, sParam.m_outFilter2,
                                sParam.m_inFilter3, sParam.m_outFilter3,
                                sParam.m_inFilter4, sParam.m_outFilter4,
                                sParam.m_inFilterUn, sParam.m_outFilterUn
                            );

                        calcedDataNum = 0;

                        flickBuffer = new double[dataNumPerCyc];
                        // Splits the block into 100 equal parts and reports each part's mean. At
                        // 10000 Hz, 10000 samples give 100 values of 100 samples, 10 ms each.
                        int subNum = outData.Length / 100;
                        for (int iI = 0; iI < 100; iI++) {
                            double[] x = new double[subNum];
                            Array.Copy(outData, iI * x.Length, x, 0, x.Length);
                            pinstList.Add(x.Average());
                        }

                        // Stores the block at its place in the interval. After the third block
                        // flickDataLength is 30000, so outData goes to positions 20000 to 29999.
                        System.Array.Copy(outData, 0, fpstData, flickDataLength - inData.Length, inData.Length);





                        #endregion

                        if (flickDataLength >= dataNumPerPst) {
                            // Keeps every shortFlickTime-th stored value, e.g. 6000000 values with
                            // shortFlickTime 10 give 600000 for GetPst.
                            double[] tempData = new double[flickDataLength / shortFlickTime];
                            for (int i2 = 0; i2 < flickDataLength / shortFlickTime; i2++) {
                                tempData[i2] = fpstData[shortFlickTime * i2];
                            }

                            PQAnalyzerProxy.GetPst(tempData, (uint)(dataNumPerPst / shortFlickTime), ref r);

                            // A NaN Pst drops the interval. No output changes, the Dc, Dmax and
                            // time counters are not reset, and the fallbacks below return the
                            // previous values.
                            if (!double.IsNaN(r)) {
                                isFlickUpdated = true;

                                pinstMax = tempData.Max();
                                dc = tmpDc;
                                dmax = tmpDmax;
                                // Takes the longer of the still-open run and the longest finished
                                // run.
                                if (tmpTimes33 > maxTimes33) {
                                    maxTimes33 = tmpTimes33;
                                }
                                // Counts are samples at 10000 Hz, 0.1 ms each, so the factor 0.1
                                // converts to milliseconds. The result is capped at 1000 ms.
                                dTdt33 = maxTimes33 * 0.1;
                                if (dTdt33 > 1000) {
                                    dTdt33 = 1000;
                                }

                                // Resets so the next interval reports only its own extremes.
                                tmpTimes33 = 0.0;
                                maxTimes33 = 0.0;

                                tmpDc = 0.0;
                                tmpDmax = 0.0;

                                instFlick = r;
                                preInstFlickValue = instFlick;
                                prePinstMax = pinstMax;
                                preDc = dc;
                                preDmax = dmax;
                                preDt33 = dTdt33;
                                instFlickList.Add(instFlick);

                                // Every longFlickTimes valid Pst values form one Plt, then the
                                // list starts again; intervals with a NaN Pst are not counted.
                                if (instFlickList.Count == longFlickTimes) {
                                    longFlick = CalcLongFlick();
                                    preLongFlickValue = longFlick;
                                    instFlickList.Clear();
                                }
                            }

                            //如果计算值出现Nan，则将上一个值赋给当前
                            //因为进行过滤波计算，因此前1分钟的数据是不正确的，所以直接取值前1分钟的有效值作为计算的结果
                            if (double.IsNaN(instFlick)) {
                                instFlick = preInstFlickValue;
                            }

                            if (double.IsNaN(longFlick)) {
                                longFlick = preLongFlickValue;
                            }

                            if (double.IsNaN(pinstMax)) {
                                pinstMax = prePinstMax;
                            }

                            if (double.IsNaN(dc)) {
                                dc = preDc;
                            }

                            if (double.IsNaN(dmax)) {
                                dmax = preDmax;
                            }

                            if (double.IsNaN(dTdt33)) {
                                dTdt33 = preDt33;
                            }

                            // Starts the next interval; fpstData is replaced rather than cleared.
                            flickDataLength = 0;
                            fpstData = new double[dataNumPerPst];
                        }

                    }

                    // Data left after a finished block goes to a recursive call; requiring i > 0
                    // stops recursion when no sample could be read. The inner call's values
                    // replace these. The previous-value fields were already updated above, so a
                    // Pst found here still comes back through the inner call's fallbacks.
                    if (dataNum > 0 && i > 0) {
                        double tempPinstMax;
                        double tempInstFlick;
                        double tempLongFlick;
                        double tempdc;
                        double tempdmax;
                        double tempdTdt33;

                        List<double> tempPinstList = new List<double>();
                        bool tempIsPinstUpdated;
                        bool tempIsFlickUpdated;

                        CalcFlickInst(chNo, startNo, dataNum, vol, freq, out tempPinstMax, out tempInstFlick, out tempLongFlick, out tempdc, out tempdmax, out tempdTdt33, out tempPinstList, out tempIsPinstUpdated, out tempIsFlickUpdated);

                        // Pinst values from both calls are kept in time order, and each flag
                        // reports an update in either call.
                        pinstList.AddRange(tempPinstList);
                        isPinstUpdated |= tempIsPinstUpdated;
                        isFlickUpdated |= tempIsFlickUpdated;
                        pinstMax = tempPinstMax;
                        instFlick = tempInstFlick;
                        longFlick = tempLongFlick;
                        dc = tempdc;
                        dmax = tempdmax;
                        dTdt33 = tempdTdt33;
                    }
                }

                ///要写到这里，防止计算到一半出错
                #region Nan 赋值
                if (double.IsNaN(instFlick)) {
                    // This final fallback also covers values left NaN because no interval ended in
                    // this call.
                    instFlick = preInstFlickValue;
                }

                if (double.IsNaN(longFlick)) {
                    longFlick = preLongFlickValue;
                }

                if (double.IsNaN(pinstMax)) {
                    pinstMax = prePinstMax;
                }

                if (double.IsNaN(dc)) {
                    dc = preDc;
                }

                if (double.IsNaN(dmax)) {
                    dmax = preDmax;
                }

                if (double.IsNaN(dTdt33)) {
                    dTdt33 = preDt33;
                }
                #endregion

            } catch (Exception ex) {
                // Any exception is logged and swallowed. Outputs keep whatever they had been
                // assigned, NaN included, because the fallback step above is skipped.
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("calc Flicker：{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Pause or resume. Zeroing both counters drops the partly filled block and interval, so
        /// collection restarts on a block boundary after resuming.
        /// </summary>
        public void SetPause(bool isPause) {
            lock (this.lockObject) {
                this.isPause = isPause;

                this.flickDataLength = 0;
                this.calcedDataNum = 0;
            }
        }

        /// <summary>
        /// 是否开始计算虚拟P0成功
        /// </summary>
        /// <param name="p0p">起始点的相位角度</param>
        /// <param name="cycPoints">开始计算出数据需要的点数</param>
        /// <returns></returns>
        private bool CalcVirtualP0(int chNo, long startNo, int dataNum, out double p0p, out int cycPoints) {
            // Estimates the fundamental's phase at startNo on channel chNo and its raw samples per
            // cycle. Returns false when the channel is out of range or CalcFreq finds fewer than
            // three cycle marks.
            bool isSuccess = false;

            p0p = double.NaN;
            cycPoints = 0;

            long no = 0;

            List<double> fundWaveList = new List<double>();

            double tmaxFreqFlicker = 0;

            if (chNo >= 0 && chNo < filterData.TagNum) {
                no = startNo;
                // Reads the frequency-filtered signal at stepNum spacing, stopping at the end of
                // the range or of the data held by the filter model.
                while (no < startNo + dataNum && no >= filterData.OriginNo && no < filterData.OriginNo + filterData.DataNum) {
                    double calcData = filterData.GetCalcData(FilterType.Frequency, chNo, no);

                    fundWaveList.Add(calcData);

                    no += stepNum;
                }


                long[] cycIndexs = new long[20002];
                double[] inBuffer = fundWaveList.ToArray();
                double fundwaveFreq = 0;
                int cycCount = 0;

                ushort changeType = 0;

                //fundwaveFreq 输出
                //cycCount 数目
                tmaxFreqFlicker = fundWaveList.Max()*1.5; //max(Uh)*1.5

                // CalcFreq gets the decimated rate because the buffer holds every stepNum-th
                // sample, e.g. 20000 Hz with stepNum 2 gives 10000. Its threshold is 1.5 times the
                // buffer maximum.
                uint dataFreq = (uint)System.Math.Round(1.0 / filterData.Interval);
                PQAnalyzerProxy.CalcFreq(false, true, tmaxFreqFlicker, (uint)(dataFreq / stepNum), inBuffer, (uint)inBuffer.Length, cycIndexs, ref fundwaveFreq, ref cycCount, ref changeType);

                #region 计算P0的相位
                if (cycCount > 2) //至少要大于1个周期
                {
                    // phi is the filter delay in decimated samples. Marks earlier than phi are
                    // dropped and the rest are shifted back by phi.
                    int phi = CommonFunc.PhiBack5(sampleRate, fundwaveFreq, cutOff);
                    ///注意，cycIndexs是一次计算的所有的索引，因此找到第一个大于滤波延迟的索引
                    ///然后依此计算到最后一个索引
                    List<long> cycIndexs_fix = new List<long>();

                    int firstIndex = -1;
                    for (int i2 = 0; i2 < cycCount; i2++) {
                        if (cycIndexs[i2] >= phi) {
                            cycIndexs_fix.Add(cycIndexs[i2] - phi);

                            if (firstIndex < 0) {
                                firstIndex = i2;
                            }
                        }
                    }

                    double VShift = 0.0;
                    // changeType 1 puts the first mark at phase 0; any other value puts it at 180
                    // degrees.
                    if (changeType == 1) {
                        //上升
                        VShift = 0;
                    } else {
                        //下降
                        VShift = 180;
                    }

                    // Raw samples per cycle, e.g. 20000 Hz at 50 Hz gives 400.
                    int cycPoints0 = (int)System.Math.Round(dataFreq / fundwaveFreq);

                    // Phase at startNo: the first mark's raw offset as a fraction of a cycle,
                    // subtracted from that mark's phase. Mark 100 at stepNum 2 with 400 samples
                    // per cycle is half a cycle, so 0 − 180 gives −180.
                    double tp0p = VShift - (double)cycIndexs_fix[0] * stepNum / (double)cycPoints0 * 360;
                    p0p = tp0p;
                    cycPoints = cycPoints0;

                    isSuccess = true;
                }
                #endregion
            }

            return isSuccess;
        }

        /// <summary>
        /// 创建虚拟数据 用于闪变的点源计算
        /// </summary>
        private void CreateVirtualData(int chNo, long startNo, int dataNum, int vol, int freq, out List<double> VirtualData, out List<double> freqDataList) {
            bool isSuccess = false;
            VirtualData = new List<double>();
            freqDataList = new List<double>();

            //temporary
            List<double> Uut = new List<double>();

            
            double p0p_x;
            int cycPoints_x;
            // Both chNo and chNo+1 must yield a phase. If either fails, both lists stay empty and
            // the caller consumes no samples.
            isSuccess = CalcVirtualP0(chNo, startNo, dataNum, out p0p_x, out cycPoints_x); //计算x点对应的P0值

            double p0p_y = 0;
            int cycPoints_y = 0;
            if (isSuccess) {
                isSuccess = CalcVirtualP0(chNo + 1, startNo, dataNum, out p0p_y, out cycPoints_y); //计算y点对应的P0值
            }

            if (isSuccess) {
                //p0計算成功;开始计算虚拟校正波形

                long no = 0;
                List<double> freqList = new List<double>();

                if (chNo >= 0 && chNo < filterData.TagNum) {
                    //垒原空间的校正值计算

                    no = startNo;
                    while (no < startNo + dataNum && no >= filterData.OriginNo && no < filterData.OriginNo + filterData.DataNum) {
                        double Iut = filterData.GetCalcData(FilterType.V1, chNo, no);
                        double Iuv = filterData.GetCalcData(FilterType.V1, chNo + 1, no);
                        long lastNo = no > filterData.OriginNo ? no - 1 : no;
                        long nextNo = no + 1 < filterData.OriginNo + filterData.DataNum ? no + 1 : no;
                        // Slope of channel chNo+1 by a central difference over the neighbouring
                        // raw samples, one-sided at the ends of the held data, divided by the time
                        // between them.
                        double IuvSlope = (filterData.GetCalcData(FilterType.V1, chNo + 1, nextNo) - filterData.GetCalcData(FilterType.V1, chNo + 1, lastNo)) / ((nextNo - lastNo) * filterData.Interval);

                        // Phase advances 360 degrees per cycPoints_x raw samples from startNo,
                        // continuing the phase found by CalcVirtualP0.
                        double BuutTheta = (no - startNo) / (double)cycPoints_x * 360;
                        double BuutThetaH = p0p_x + BuutTheta;
                        // The ideal sine's peak is the RatedU of the test selected by virIndex
                        // scaled by √2/√3.
                        double BuutInstant = System.Math.Sqrt(2.0 / 3.0) * flickSet.VirtualFlickTestList[virIndex].RatedU * System.Math.Sin(BuutThetaH / 180 * System.Math.PI);
                        // Resistive drop: Rfic times the chNo+1 signal.
                        double BuutOffsetInstant = flickSet.VirtualFlickTestList[virIndex].Rfic.Value * Iuv;

                        double deltaPhi = (no - startNo) / (double)cycPoints_y * 360;
                        double deltaPhiH = p0p_y + deltaPhi;
                        // Xfic/(2πf) times the slope adds the inductive drop. The source sample is
                        // the sine plus both drops, so with Rfic and Xfic at 0 it is the ideal
                        // sine alone.
                        double deltaUInstant = (flickSet.VirtualFlickTestList[virIndex].Xfic.Value / (2 * System.Math.PI * freq)) * IuvSlope;

                        double BUutSourceInstant = BuutInstant + BuutOffsetInstant + deltaUInstant;
                        VirtualData.Add(BUutSourceInstant);
                        Uut.Add(BuutInstant);

                        // Frequency samples come from chNo, paired one to one with the synthesized
                        // values.
                        double freqData = filterData.GetCalcData(FilterType.Frequency, chNo, no);

                        freqDataList.Add(freqData);

                        no += stepNum;
                    }
                }
            }
        }

        /// <summary>
        /// 不加虚拟数据的直接从滤波器中取数据
        /// </summary>
        private void GetData(int chNo, long startNo, int dataNum, out List<double> dataList, out List<double> freqDataList) {

            freqDataList = new List<double>();

            dataList = new List<double>();

            long no = 0;

            // An invalid channel or a range outside the held data returns empty lists, which every
            // caller treats as nothing consumed.
            if (chNo >= 0 && chNo < filterData.TagNum) {

                no = startNo;

                while (no < startNo + dataNum && no >= filterData.OriginNo && no < filterData.OriginNo + filterData.DataNum) {
                    // V1 and Frequency are read at the same index, so the two lists stay aligned
                    // element for element.
                    double data = filterData.GetCalcData(FilterType.V1, chNo, no);

                    dataList.Add(data);

                    double freqData = filterData.GetCalcData(FilterType.Frequency, chNo, no);

                    freqDataList.Add(freqData);

                    no += stepNum;
                }
            }
        }

        /// <summary>
        /// Splits the voltage into cycles using marks found on the frequency-filtered signal and
        /// compares each cycle's RMS against the reference level and a rolling window. This updates
        /// Dmax, Dc and the time at or above tmax. Samples after the last full cycle are kept in
        /// rFreqList and rList and put in front of the next block.
        /// </summary>
        private void CalcDParaOnTime(int vol, int freq, double[] dataIn, double[] freqIn, ref List<double> rFreqList, ref List<double> rList,
           ref bool isSteady, ref List<double> tmpRms, ref double tmpTimes, ref double tmpSteady, ref double tmpDc, ref double firstDc, ref double tmpDmax, ref double tmpTimes33, ref double maxTimes33) {
            long[] cyclist = new long[20002];
            double fundwave_freq = 0;
            int cycP_num = 0;
            // The detection threshold is 1.5 times the nominal voltage vol.
            double freqTmax = vol * 1.5;
            ushort changetype = 0;

            ///把上一个的数据存储集合和当前的数据集合相加
            List<double> dataFreqList = new List<double>();
            dataFreqList.AddRange(rFreqList);
            dataFreqList.AddRange(freqIn);

            double[] inBuffer = dataFreqList.ToArray();

            // Marks are searched over the carried-over samples followed by the new block, at the
            // 10000 Hz rate of the decimated data.
            PQAnalyzerProxy.CalcFreq(false, false, freqTmax, (uint)baseSampleRate, inBuffer, (uint)inBuffer.Length, cyclist, ref fundwave_freq, ref cycP_num, ref changetype);

            // Nothing is updated unless at least two marks exist, since a cycle needs a start and
            // an end.
            if (cycP_num > 1) {
                //至少要大于一个周期
                int phi = CommonFunc.PhiBack5(sampleRate, fundwave_freq, cutOff);

                List<long> cyclistList = new List<long>();
                int pos_start = -1;
                for (int i = 0; i < cycP_num; i++) {
                    if (cyclist[i] >= phi) {
                        cyclistList.Add(cyclist[i] - phi);
                        if (pos_start < 0) {
                            pos_start = i;
                        }
                    }
                }

                int cycCount = cyclistList.Count;
                // Samples after the last mark: a 10300-sample buffer whose last mark is at 10100
                // leaves 200 for the next call.
                int remainlength = (int)(inBuffer.Length - cyclistList[cycCount - 1]);
                if (remainlength > 0) {
                    double[] t = new double[remainlength];
                    Array.Copy(inBuffer, cyclistList[cycCount - 1], t, 0, remainlength);

                    rFreqList = new List<double>(t);
                }

                // The voltage buffer is built the same way, so its indexes match the frequency
                // marks.
                List<double> tmpDataList = new List<double>();
                tmpDataList.AddRange(rList);
                tmpDataList.AddRange(dataIn);

                if (remainlength > 0) {
                    double[] t = new double[remainlength];
                    Array.Copy(tmpDataList.ToArray(), cyclistList[cycCount - 1], t, 0, remainlength);
                    rList = new List<double>(t);
                }

                // One RMS per span between consecutive marks; dlen is the span length in samples.
                for (int i = 0; i < cycCount - 1; i++) {
                    int dlen = (int)(cyclistList[i + 1] - cyclistList[i]);
                    double[] ID = tmpDataList.Skip((int)cyclistList[i]).Take(dlen).ToArray();
                    double IDrms = CalcRms(ID);

                    // The very first cycle becomes the reference level.
                    if (tmpSteady == 0) {
                        tmpSteady = IDrms;
                        isSteady = false;

                        tmpTimes = 0.0;
                        tmpTimes33 = 0.0;
                        maxTimes33 = 0.0;
                    } else {
                        // Relative deviation from the reference, e.g. 213.4 V against 220 V with
                        // ratedU 220 gives 0.03.
                        double tmpD = System.Math.Abs((IDrms - tmpSteady) / ratedU);
                        if (tmpD > tmpDmax) {
                            tmpDmax = tmpD;
                        }

                        // Time at or above tmax counts only after the first steady state has been
                        // found.
                        if (firstDc != 0) {
                            if (tmpD >= tmax) {
                                tmpTimes33 += (double)dlen;
                            }
                        }

                        // In a steady state, a cycle more than dmin from the window average or
                        // from the reference ends that state and clears the window; otherwise the
                        // cycle joins the window.
                        if (isSteady) {
                            List<double> dataList = tmpRms.Where(c => !double.IsNaN(c)).ToList();
                            double avg = dataList.Average();
                            if (System.Math.Abs((IDrms - avg) / ratedU) > dmin || tmpD > dmin) {
                                if (isSteady) {
                                    isSteady = false;
                                    tmpTimes = 0.0;
                                    for (int j = 0; j < tmpRms.Count; j++) {
                                        tmpRms[j] = double.NaN;
                                    }
                                }
                            } else {
                                tmpTimes += 1.0;
                                tmpRms.RemoveAt(0);
                                tmpRms.Add(IDrms);
                            }
                        } else {
                            // Outside a steady state each cycle enters the window. Once no NaN
                            // remains, a spread of at most dmin around the window average marks a
                            // new steady state.
                            tmpRms.RemoveAt(0);
                            tmpRms.Add(IDrms);

                            List<double> dataList = tmpRms.Where(c => !double.IsNaN(c)).ToList();
                            if (dataList.Count == tmpRms.Count) {
                                //数值间计数都有值，则计算实际的值
                                double max = dataList.Max();
                                double min = dataList.Min();
                                double avg = dataList.Average();

                                // up is the larger of the two distances from the average, to the
                                // max and to the min.
                                double up = max - avg;
                                if (up < avg - min) {
                                    up = avg - min;
                                }

                                if (System.Math.Abs(up / ratedU) <= dmin) {
                                    isSteady = true;
                                    if (tmpTimes33 > 1000.0) {
                                        tmpTimes33 = tmpTimes33 - dlen;
                                    }
                                    // The run since the previous steady state is closed, and the
                                    // longest run is kept for the interval.
                                    if (tmpTimes33 > maxTimes33) {
                                        maxTimes33 = tmpTimes33;
                                    }

                                    tmpTimes33 = 0.0;

                                    if (firstDc == 0) {
                                        firstDc = IDrms;
                                    }

                                    if (tmpTimes == 0) {
                                        tmpTimes = 100;
                                    }

                                    // Dc becomes the largest deviation at which a new steady state
                                    // was found, and the reference moves to the window average.
                                    if (tmpSteady == 0) {
                                        tmpSteady = IDrms;
                                    } else {
                                        if (tmpD > tmpDc) {
                                            tmpDc = tmpD;
                                        }

                                        tmpSteady = dataList.Average();
                                    }
                                }
                            }
                        }
                    }
                }//end for

            }
        }


        /// <summary>
        /// Square root of the mean square; an empty array gives 0/0, which is NaN.
        /// </summary>
        private double CalcRms(double[] dataIn) {
            double result = 0;

            foreach (var data in dataIn) {
                result += data * data;
            }

            result = result / (double)dataIn.Length;

            result = System.Math.Sqrt(result);

            return result;
        }

        /// <summary>
        /// 根据IEC标准 计算长时闪变值
        /// </summary>
        /// <returns></returns>
        private double CalcLongFlick() {
            // Plt is the cube root of the mean cube of the Pst values: eleven values of 1.0 and
            // one of 2.0 give (19/12)^(1/3), about 1.166.
            double result = 0;

            foreach (double instFlick in instFlickList) {
                result += System.Math.Pow(instFlick, 3);
            }

            return System.Math.Pow(result / (double)instFlickList.Count, 1.0 / 3.0);
        }

        /// <summary>
        /// Warm-up variant that takes at most dataNumOfInit samples, one block at a time. Each full
        /// block goes through GetPinst2 with the output discarded, and the method returns true only
        /// once exactly dataNumOfInit samples have been taken.
        /// </summary>
        private bool InitCalcFlickInst(List<double> dataIn, ref long startNo, ref int dataNum) {
            bool bSucceed = false;
            int i;
            for (i = 0; i < dataIn.Count; i++) {
                if (flickDataLength >= dataNumOfInit || calcedDataNum >= dataNumPerCyc)
                    break;

                flickBuffer[calcedDataNum] = dataIn[i];
                flickDataLength++;

                calcedDataNum++;
            }

            dataNum -= i * stepNum;

            startNo = startNo + i * stepNum;


            if (flickDataLength == dataNumOfInit || calcedDataNum == dataNumPerCyc) {
                double[] inBuffer = flickBuffer.ToArray();
                PQAnalyzerProxy.GetPinst2(inBuffer, (uint)inBuffer.Length, inBuffer,
                   sParam.freq, sParam.vol,
                   sParam.m_inFilter1, sParam.m_outFilter1,
                   sParam.m_inFilter2, sParam.m_outFilter2,
                   sParam.m_inFilter3, sParam.m_outFilter3,
                   sParam.m_inFilter4, sParam.m_outFilter4,
                   sParam.m_inFilterUn, sParam.m_outFilterUn);

                calcedDataNum = 0;
                flickBuffer = new double[dataNumPerCyc];
            }

            if (flickDataLength == dataNumOfInit) {
                bSucceed = true;
            }

            return bSucceed;
        }

        /// <summary>
        /// 保持滤波器
        /// 
        /// 只要dataIn的长度大于0，就可以刷新dataNum和startNo（即使未达到初始化的数据量）
        /// </summary>
        /// <param name="dataIn"></param>
        /// <param name="startNo"></param>
        /// <param name="dataNum"></param>
        /// <returns></returns>
        private bool KeepFilter(List<double> dataIn, ref long startNo, ref int dataNum) {
            // All of dataIn is consumed in one call, even beyond the warm-up count, so startNo and
            // dataNum move past every sample read.
            int iLen = dataIn.Count;

            dataNum -= iLen * stepNum;
            startNo += iLen * stepNum;

            double[] inBuffer = dataIn.ToArray();
            // The output overwrites the local copy and is not read. Passing the samples through
            // keeps later GetPinst2 calls following on from them.
            PQAnalyzerProxy.GetPinst2(inBuffer, (uint)inBuffer.Length, inBuffer,
                   sParam.freq, sParam.vol,
                   sParam.m_inFilter1, sParam.m_outFilter1,
                   sParam.m_inFilter2, sParam.m_outFilter2,
                   sParam.m_inFilter3, sParam.m_outFilter3,
                   sParam.m_inFilter4, sParam.m_outFilter4,
                   sParam.m_inFilterUn, sParam.m_outFilterUn);

            // InitDataCnt stops growing once it reaches the threshold, and a pause during the
            // first warm-up resets it. With dataNumOfInit 600000 and 10000 samples per call, the
            // 60th call returns true.
            if (InitDataCnt < dataNumOfInit) {
                InitDataCnt += iLen;
            }


            return InitDataCnt >= dataNumOfInit;
        }
    }
}
