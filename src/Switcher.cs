/*
 * Computes flicker results for one channel from filtered samples, driven by a switch-test status
 * that another caller sets. Setup must run first: it derives a decimation step from the sample
 * interval, sizes the initialization and per-cycle sample counts, and resets the buffers and the
 * native flicker state. Each CalcFlickInst call reads samples, either real or a virtual signal
 * built from two channels. While initializing, it feeds them to InitCalcFlickInst. Otherwise it
 * collects one cycle at a time for the native Pinst and Pst routines and for the RMS step analysis
 * in CalcDParaOnTime. Status and request flag are shared under a static lock, and when no new
 * result comes out, the last results are returned.
 */
using MelviRix.LibPQAnalyzerProxy;
using MelviRix.Power.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Power.Math
{
    public class Switcher
    {
        public Action FlickerTimerTickEvent;
        /// <summary>
        /// This lock is static, so it is shared by every Switcher instance and not only by this
        /// one.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// flickBuffer, freqFlickBuffer and DParamBuffer collect decimated samples until
        /// calcedDataNum reaches dataNumPerCyc, and are then replaced with new lists.
        /// </summary>
        private List<double> flickBuffer;
        private List<double> freqFlickBuffer;
        private List<double> DParamBuffer;
        /// <summary>
        /// Holds the Pinst values added each cycle. It is passed to GetPst and cleared after a
        /// requested result.
        /// </summary>
        private List<double> fpstData;
        /// <summary>
        /// Both counts are in decimated samples: initialization needs sampleRate * FlickerInitTime
        /// samples, and one cycle needs sampleRate samples.
        /// </summary>
        private int dataNumOfInit;
        private int dataNumPerCyc;
        /// <summary>
        /// flickDataLength counts samples since initialization or the last result, and
        /// calcedDataNum counts samples within the current cycle.
        /// </summary>
        private int flickDataLength;
        private int calcedDataNum;
        /// <summary>
        /// status and needCalc are written and read under lockObject.
        /// </summary>
        private SwitchStatus status;
        private bool needCalc;
        /// <summary>
        /// Stays true until initialization has taken in dataNumOfInit samples.
        /// </summary>
        private bool firstCalc;
        /// <summary>
        /// The pre values are the last results. They are returned in place of outputs that are
        /// still NaN.
        /// </summary>
        private double preInstFlickValue;
        private double prePinstMax;
        private double preDc;
        private double preDmax;
        private double preDt33;
        private double preKf;
        private double preKu;
        private double preCf;
        private bool isVirtual;
        /// <summary>
        /// Only every stepNum-th sample index is read, so the effective rate becomes
        /// baseSampleRate.
        /// </summary>
        private int stepNum;
        private const int baseSampleRate = 10000;
        private int sampleRate;
        private FlickSetDataModel flickSet;
        private SFilterParam sParam;
        /// <summary>
        /// Set in CalcFlickInst from the fundamental-wave filter. It is passed to PhiBack5 to shift
        /// the zero-crossing positions.
        /// </summary>
        private double cutOff;
        /// <summary>
        /// The values from here through maxTimes33 hold the step-analysis state that
        /// CalcDParaOnTime updates by ref from one cycle to the next.
        /// </summary>
        private bool isSteady;
        private bool isFirstZero;
        private double tmpTimes;
        private double tmpSteady;
        private double tmpDc;
        private double firstDc;
        private double tmpDmax;
        private double tmpTimes33;
        private double maxTimes33;
        /// <summary>
        /// Index into VirtualFlickTestList. It is -1 when the setup is not virtual.
        /// </summary>
        private int virIndex = -1;
        private double ratedU = 220.0;
        private int tp = 60;
        /// <summary>
        /// False when the input rate is below baseSampleRate. In that case CalcFlickInst computes
        /// nothing.
        /// </summary>
        private bool canCalcFlick = true;
        private FilterDataModel filterData = FilterDataModel.Instance;
        /// <summary>
        /// tmax and dmin are fractions taken from the flickSet percentages.
        /// </summary>
        private double tmax = double.NaN;
        private double dmin = double.NaN;
        /// <summary>
        /// A sliding window of RMS values. Setup fills it with NaN.
        /// </summary>
        private List<double> tmpRms = new List<double>();
        private double maxRms = double.NaN;
        private double minRms = double.NaN;
        /// <summary>
        /// These lists hold the tail of samples after the last crossing used, and are put in front
        /// of the next cycle's data.
        /// </summary>
        private List<double> rFreqList = new List<double>();
        private List<double> rList = new List<double>();

        public Switcher()
        {
            this.flickBuffer = null;
            this.freqFlickBuffer = null;
            this.DParamBuffer = null;
            this.stepNum = 1;
            this.firstCalc = true;
            this.preInstFlickValue = double.NaN;
            this.prePinstMax = double.NaN;
            this.preDc = double.NaN;
            this.preDmax = double.NaN;
            this.preDt33 = double.NaN;
            this.preKf = double.NaN;
            this.preKu = double.NaN;
            this.preCf = double.NaN;
            this.sParam = new SFilterParam();
            this.status = SwitchStatus.none;
            this.needCalc = false;
        }

        public void Setup(FilterDataModel filterData, FlickSetDataModel flickSet, int freq = 0, int vol = 1
            , bool isVirtual = false, int virtualIndex = -1, double ratedU = 220.0, int tp = 60)
        {
            this.isVirtual = isVirtual;
            this.virIndex = virtualIndex;
            this.tp = tp;
            // For a setup that is not virtual, virIndex is forced back to -1 whatever was passed
            // in.
            if (!isVirtual)
            {
                this.virIndex = -1;
                tp = 0;
            }
            this.flickSet = flickSet;
            this.ratedU = ratedU;

            // Example: an Interval of 0.00005 s gives 20000, so stepNum is 2 and sampleRate
            // becomes 10000. An Interval of 0.0002 s gives 5000, which is below the base rate, so
            // stepNum stays 1 and canCalcFlick is false.
            this.sampleRate = (int)System.Math.Round(1 / filterData.Interval);
            if(this.sampleRate >= baseSampleRate)
            {
                this.stepNum = this.sampleRate / baseSampleRate;
                this.sampleRate = baseSampleRate;
                this.canCalcFlick = true;
            }
            else
            {
                this.stepNum = 1;
                this.canCalcFlick = false;
            }
            // Both counts use the decimated rate, because the buffers only ever hold every
            // stepNum-th sample.
            this.dataNumOfInit = this.sampleRate * CommonParams.FlickerInitTime;
            this.dataNumPerCyc = this.sampleRate;
            this.status = SwitchStatus.stop;
            this.needCalc = false;
            this.flickBuffer = new List<double>();
            this.freqFlickBuffer = new List<double>();
            this.DParamBuffer = new List<double>();
            this.fpstData = new List<double>();
            this.flickDataLength = 0;
            this.tmax = flickSet.Tmax / 100.0;
            this.dmin = flickSet.Dmin / 100.0;
            // Resets the native flicker state. The filter state between GetPinst2 calls is carried
            // in sParam.
            PQAnalyzerProxy.InitFlick(freq, vol);
            this.sParam.freq = freq;
            this.sParam.vol = vol;
            this.firstCalc = true;
            this.preInstFlickValue = double.NaN;
            this.prePinstMax = double.NaN;
            this.preDc = double.NaN;
            this.preDmax = double.NaN;
            this.preDt33 = double.NaN;
            this.tmpRms = new List<double>();
            // The window has 100 slots, or 120 when freq is 60. All slots start as NaN, so
            // CalcDParaOnTime waits until the window holds only real RMS values before it judges
            // steadiness.
            int num = 100;
            if (freq == 60) num = 120;
            for (int index = 0; index < num; index++)
                this.tmpRms.Add(double.NaN);
        }

        /// <summary>
        /// Only the run status sets needCalc, which asks CalcFlickInst for one result at the next
        /// completed cycle. Any other status cancels a pending request.
        /// </summary>
        public void SetSwitchTestStatus(SwitchStatus status)
        {
            lock (Switcher.lockObject)
            {
                this.status = status;
                if (status == SwitchStatus.run)
                {
                    this.needCalc = true;
                    return;
                }
                this.needCalc = false;
            }
        }

        /// <summary>
        /// Returns true once initialization has finished and firstCalc has been cleared.
        /// </summary>
        public bool GetInitStatus()
        {
            return !this.firstCalc;
        }

        /// <summary>
        /// Estimates the starting phase in degrees of a channel's fundamental wave, and the number
        /// of raw samples per cycle. Samples are read every stepNum indexes, and only while inside
        /// the stored range. Returns false, with p0p NaN and cycPoints 0, when chNo is out of range
        /// or CalcFreq reports fewer than three crossings.
        /// </summary>
        private bool CalcVirtualP0(int chNo, long startNo, int dataNum, out double p0p, out int cycPoints)
        {
            bool retVal = false;
            p0p = double.NaN;
            cycPoints = 0;
            FilterDataModel filterData = FilterDataModel.Instance;
            long nowNo = 0;
            List<double> tmpList = new List<double>();
            if (0 <= chNo && chNo < filterData.TagNum)
            {
                nowNo = startNo;
                while (nowNo < startNo + dataNum && filterData.OriginNo <= nowNo && nowNo < filterData.OriginNo + filterData.DataNum)
                {
                    double chVVal = filterData.GetCalcData(FilterType.fundWave, chNo, nowNo);
                    tmpList.Add(chVVal);
                    nowNo += this.stepNum;
                }
                //calc
                long[] crossPTList = new long[20002];
                double[] dataList = tmpList.ToArray();
                double freq = 0;
                int freqCycleCount = 0;
                ushort wave = 0;
                double thrVal = tmpList.Max() * 1.5;
                uint interval = (uint)System.Math.Round(1.0 / filterData.Interval);
                // The rate passed is interval / stepNum, because tmpList holds only every
                // stepNum-th sample.
                PQAnalyzerProxy.CalcFreq(false, true, thrVal, (uint)(interval / stepNum), dataList, (uint)dataList.Length, crossPTList, ref freq, ref freqCycleCount, ref wave);
                if (2 < freqCycleCount)
                {
                    // Crossings before startP are dropped, and the rest are shifted back by
                    // startP. This puts positions relative to the PhiBack5 offset for this rate,
                    // frequency and cutoff.
                    int startP = CommonFunc.PhiBack5(sampleRate, freq, cutOff);
                    List<long> newCrossPTList = new List<long>();
                    int firstIndex = -1;
                    for (int index = 0; index < freqCycleCount; index++)
                    {
                        if (crossPTList[index] >= startP)
                        {
                            newCrossPTList.Add(crossPTList[index] - startP);
                            if (firstIndex < 0)
                                firstIndex = index;
                        }
                    }
                    double p0Tmp = 0.0;
                    // wave selects the base angle: 0 degrees when it is 1, and 180 otherwise.
                    if (wave == 1)
                    {
                        p0Tmp = 0.0;
                    }
                    else
                    {
                        p0Tmp = 180.0;
                    }
                    // cycPoints counts raw samples, so the first crossing, which is a decimated
                    // index, is multiplied by stepNum. Example: interval 20000 and freq 50 give
                    // cycPoints 400. A crossing at decimated index 50 with stepNum 2 is 100 raw
                    // samples, which is 90 degrees, so p0p = p0Tmp - 90.
                    cycPoints = (int)System.Math.Round(interval / freq);
                    double phi = (double)newCrossPTList[0] * stepNum / (double)cycPoints * 360.0;
                    p0p = p0Tmp - phi;
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds a virtual signal from channel chNo and channel chNo + 1, the second being used as
        /// the current term. The signal is a sine at the test's RatedU scaled by sqrt(2/3) and
        /// phased from CalcVirtualP0. To it are added Rfic times the current and Xfic/(2*pi*freq)
        /// times the current's slope. The result is empty when either phase estimate fails or chNo
        /// is out of range.
        /// </summary>
        private void CreateVirtualData(int chNo, long startNo, int dataNum, int vol, int freq, out List<double> VirtualData)
        {
            bool retVal = false;
            VirtualData = new List<double>();
            List<double> VirtualData2 = new List<double>();
            double p0p = 0.0;
            double p0i = 0.0;
            int p0pCycPoints = 0;
            int p0iCycPoints = 0;
            retVal = CalcVirtualP0(chNo, startNo, dataNum, out p0p, out p0pCycPoints);
            if (retVal)
            {
                retVal = CalcVirtualP0(chNo + 1, startNo, dataNum, out p0i, out p0iCycPoints);
            }
            if (retVal)
            {
                long nowNo = 0;
                List<double> tmpList = new List<double>();
                if (0 <= chNo && chNo < filterData.TagNum)
                {
                    nowNo = startNo;
                    while (nowNo < startNo + dataNum && filterData.OriginNo <= nowNo && nowNo < filterData.OriginNo + filterData.DataNum)
                    {
                        double chVVal = filterData.GetCalcData(FilterType.Original, chNo, nowNo);
                        double chIVal = filterData.GetCalcData(FilterType.Original, chNo + 1, nowNo);
                        // The slope is a central difference over the neighbouring raw indexes, not
                        // over stepNum. At either end of the stored range it becomes one-sided,
                        // because lastNo or nextNo equals nowNo there.
                        long lastNo = nowNo > filterData.OriginNo ? nowNo - 1 : nowNo;
                        long nextNo = nowNo + 1 < filterData.OriginNo + filterData.DataNum ? nowNo + 1 : nowNo;
                        double chISlope = (filterData.GetCalcData(FilterType.Original, chNo + 1, nextNo) - filterData.GetCalcData(FilterType.Original, chNo + 1, lastNo)) / ((nextNo - lastNo) * filterData.Interval);
                        // The phase advances by 360 degrees per p0pCycPoints raw samples, counted
                        // from startNo.
                        double phiPNow = ((double)(nowNo - startNo) / (double)p0pCycPoints) * 360.0;
                        double phiP = p0p + phiPNow;
                        double vVal = System.Math.Sqrt(2.0 / 3.0) * flickSet.VirtualFlickTestList[virIndex].RatedU * System.Math.Sin((phiP / 180.0) * System.Math.PI);
                        double xVal = flickSet.VirtualFlickTestList[virIndex].Rfic.Value * chIVal;
                        double phiINow = (double)(nowNo - startNo) / (double)p0iCycPoints * 360;
                        double phiI = p0i + phiINow;
                        double zVal = flickSet.VirtualFlickTestList[virIndex].Xfic.Value / (2 * System.Math.PI * (double)freq) * chISlope;
                        double sVal = vVal + xVal + zVal;
                        VirtualData.Add(sVal);
                        VirtualData2.Add(vVal);
                        nowNo += this.stepNum;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the raw and fundamental-wave values of one channel at every stepNum-th index from
        /// startNo. It stops at dataNum or at the end of the stored range. Both lists stay empty
        /// for an invalid chNo.
        /// </summary>
        private void GetData(int chNo, long startNo, int dataNum, out List<double> dataList, out List<double> freqDataList)
        {
            freqDataList = new List<double>();
            dataList = new List<double>();
            long nowNo = 0;
            if (0 <= chNo && chNo < filterData.TagNum)
            {
                nowNo = startNo;
                while (nowNo < startNo + dataNum && filterData.OriginNo <= nowNo && nowNo < filterData.OriginNo + filterData.DataNum)
                {
                    double chVal = filterData.GetCalcData(FilterType.Original, chNo, nowNo);
                    dataList.Add(chVal);
                    double chFVal = filterData.GetCalcData(FilterType.fundWave, chNo, nowNo);
                    freqDataList.Add(chFVal);
                    nowNo += this.stepNum;
                }
            }
        }

        /// <summary>
        /// Runs the RMS step analysis for one cycle. The leftover samples from the previous call
        /// are put in front, so that crossing positions line up across calls. Crossings are found
        /// on the fundamental-wave data and shifted by the PhiBack5 offset. The tail after the last
        /// crossing is saved for the next call. Every state argument is a field passed by ref, so
        /// results build up until CalcFlickInst resets them.
        /// </summary>
        private void CalcDParaOnTime(int vol, int freq, double[] dataIn, double[] freqIn, ref List<double> rFreqList, ref List<double> rList
            , ref bool isSteady
            , ref List<double> tmpRms, ref double tmpTimes, ref double tmpSteady
            , ref double tmpDc, ref double firstDc, ref double tmpDmax
            , ref double tmpTimes33, ref double maxTimes33
            , ref double maxRms, ref double minRms)
        {
            long[] crossPTList = new long[20000 + 2];
            double calcFreq = 0;
            int freqCycleCount = 0;
            double thrVal = vol * 1.5;
            ushort wave = 0;
            List<double> subListF = new List<double>();
            subListF.AddRange(rFreqList);
            subListF.AddRange(freqIn);
            double[] dataF = subListF.ToArray();
            PQAnalyzerProxy.CalcFreq(false, false, thrVal, (uint)sampleRate, dataF, (uint)dataF.Length, crossPTList, ref calcFreq, ref freqCycleCount, ref wave);
            // Needs at least two crossings. Otherwise no state or leftover list is changed.
            if (1 < freqCycleCount)
            {
                int startP = CommonFunc.PhiBack5(sampleRate, calcFreq, cutOff);
                List<long> newCrossPTList = new List<long>();
                int firstIndex = -1;
                for (int index = 0; index < freqCycleCount; index++)
                {
                    if (crossPTList[index] >= startP)
                    {
                        newCrossPTList.Add(crossPTList[index] - startP);
                        if (firstIndex < 0)
                            firstIndex = index;
                    }
                }
                int cutNum = newCrossPTList.Count;
                // The tail starts at the last kept crossing. Example: 10000 samples with the last
                // shifted crossing at 9950 leave 50 samples to carry over.
                int remainNum = (int)(dataF.Length - newCrossPTList[cutNum - 1]);
                if (remainNum > 0)
                {
                    double[] remainF = new double[remainNum];
                    Array.Copy(dataF, newCrossPTList[cutNum - 1], remainF, 0, remainNum);
                    rFreqList = new List<double>(remainF);
                }
                List<double> newVList = new List<double>();
                newVList.AddRange(rList);
                newVList.AddRange(dataIn);
                if (remainNum > 0)
                {
                    double[] remainV = new double[remainNum];
                    // The voltage tail is cut at the same position. Both carried tails always have
                    // the same length, so the two arrays line up index for index.
                    Array.Copy(newVList.ToArray(), newCrossPTList[cutNum - 1], remainV, 0, remainNum);
                    rList = new List<double>(remainV);
                }
                // Each span from crossing index to index + 2, stepping by 2, gives one RMS value.
                // It updates maxRms and minRms, which are later used for ku.
                for (int index = 0; index < cutNum - 2; index += 2)
                {
                    int count = (int)(newCrossPTList[index + 2] - newCrossPTList[index]);
                    double[] newValue = newVList.Skip((int)newCrossPTList[index]).Take(count).ToArray();
                    double tmpT = CalcRms(newValue);
                    if (double.IsNaN(maxRms) || maxRms < tmpT)
                        maxRms = tmpT;
                    if (double.IsNaN(minRms) || minRms > tmpT)
                        minRms = tmpT;
                }
                // Each span between adjacent crossings gives one RMS value, tmpT, which drives the
                // steady-state logic below.
                for (int index = 0; index < cutNum - 1; index++)
                {
                    int count = (int)(newCrossPTList[index + 1] - newCrossPTList[index]);
                    double[] newValue = newVList.Skip((int)newCrossPTList[index]).Take(count).ToArray();
                    double tmpT = CalcRms(newValue);
                    // A tmpSteady of zero means there is no reference level yet. The first RMS
                    // value becomes the reference, and the counters restart.
                    if (tmpSteady == 0.0)
                    {
                        tmpSteady = tmpT;
                        isSteady = false;
                        tmpTimes = 0;
                        tmpTimes33 = 0.0;
                        maxTimes33 = 0.0;
                    }
                    else
                    {
                        // dmax is the deviation from the reference as a fraction of ratedU.
                        // Example: tmpT 225 against a reference of 220, with ratedU 220, gives
                        // about 0.0227. Spans whose deviation reaches tmax add their sample count
                        // to tmpTimes33, but only once a first steady level exists.
                        double dmax = System.Math.Abs((tmpT - tmpSteady) / ratedU);
                        if (dmax > tmpDmax)
                            tmpDmax = dmax;
                        if (firstDc != 0.0 && dmax >= tmax)
                        {
                            tmpTimes33 += count;
                        }
                        // While steady, a deviation beyond dmin from the window average or from
                        // the reference ends the steady state and resets the window to NaN.
                        // Otherwise the value is pushed into the window.
                        if (isSteady)
                        {
                            List<double> tmpRms_not_nan = tmpRms.Where(c => !double.IsNaN(c)).ToList();
                            double tmpMaxRms = tmpRms_not_nan.Average();
                            if (System.Math.Abs((tmpT - tmpMaxRms) / ratedU) > dmin || dmax > dmin)
                            {
                                if (isSteady)
                                {
                                    isSteady = false;
                                    tmpTimes = 0.0;
                                    for (int count2 =0;count2< tmpRms.Count; count2++)
                                    {
                                        tmpRms[count2]= double.NaN;
                                    }
                                }
                            }
                            else
                            {
                                //将tmpT与tmp_steady比较继续补充数据
                                tmpTimes += 1;
                                tmpRms.RemoveAt(0);
                                tmpRms.Add(tmpT);
                            }
                        }
                        else
                        {
                            //tmp_steady补充数据
                            tmpRms.RemoveAt(0);
                            // When not steady, the value is pushed and the loop continues until
                            // the window holds no NaN.
                            tmpRms.Add(tmpT);
                            List<double> tmpRms_not_nan = tmpRms.Where(c => !double.IsNaN(c)).ToList();
                            if (tmpRms_not_nan.Count != tmpRms.Count)
                            {
                                continue;
                            }
                            double tmpMaxRms = tmpRms_not_nan.Max();
                            double tmpMinRms = tmpRms_not_nan.Min();
                            double tmpAvgRms = tmpRms_not_nan.Average();
                            // The spread is the larger distance of the window's max or min from
                            // its average. Example: max 221, min 219.5 and average 220 give a
                            // spread of 1, and with ratedU 220 that is about 0.0045, which is then
                            // compared with dmin.
                            double tmpMaxMinDif = tmpMaxRms - tmpAvgRms;
                            if (tmpMaxMinDif < tmpAvgRms - tmpMinRms)
                                tmpMaxMinDif = tmpAvgRms - tmpMinRms;
                            if (System.Math.Abs(tmpMaxMinDif / ratedU) <= dmin)
                            {
                                isSteady = true;
                                // On entering a steady state, the over-tmax count is closed. Above
                                // 1000, the current span's count is taken back out. The largest
                                // count is kept in maxTimes33, and the running count restarts.
                                if (tmpTimes33 > 1000.0) tmpTimes33 -= count;
                                if (tmpTimes33 > maxTimes33) maxTimes33 = tmpTimes33;
                                tmpTimes33 = 0.0;
                                // The first steady RMS value is kept in firstDc, which turns on
                                // the tmax counting above.
                                if (firstDc == 0.0)
                                    firstDc = tmpT;
                                if (tmpTimes == 0)
                                    tmpTimes = 100.0;
                                if (tmpSteady == 0.0)
                                    tmpSteady = tmpT;
                                else
                                {
                                    // Each later steady level is compared with the previous
                                    // reference, and the largest relative change is kept in tmpDc.
                                    // The reference then becomes the window average.
                                    double resultDc = System.Math.Abs((tmpT - tmpSteady) / ratedU);
                                    if (resultDc > tmpDc)
                                        tmpDc = resultDc;
                                    tmpSteady = tmpRms_not_nan.Average();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Root mean square of the values. An empty array gives 0/0, which is NaN.
        /// </summary>
        private double CalcRms(double[] dataIn)
        {
            double ret = 0;
            foreach (double value in dataIn)
            {
                ret += value * value;
            }
            ret /= dataIn.Length;
            ret = System.Math.Sqrt(ret);
            return ret;
        }

        /// <summary>
        /// Feeds initialization samples into the native filter state. startNo and dataNum move past
        /// the raw indexes used, which is count times stepNum. Once the initialization length or
        /// one cycle is reached, GetPinst2 runs on the buffer to advance the state in sParam, and
        /// the buffer starts over. It returns true once flickDataLength reaches dataNumOfInit. When
        /// initialization is already done it always returns true, so during ready or pause the
        /// caller resets the counters after every call.
        /// </summary>
        private bool InitCalcFlickInst(List<double> dataIn, ref long startNo, ref int dataNum)
        {
            bool ret = !firstCalc;
            int num = dataIn.Count;

            flickBuffer.AddRange(dataIn);
            calcedDataNum += num;
            flickDataLength += num;

            dataNum = dataNum - num * this.stepNum;
            startNo = startNo + num * this.stepNum;

            if (flickDataLength == dataNumOfInit || calcedDataNum == dataNumPerCyc)
            {
                double[] dataBuffer = flickBuffer.ToArray();
                // The same array is passed as input and as output, because only the filter state
                // that ends up in sParam is needed here.
                PQAnalyzerProxy.GetPinst2(dataBuffer, (uint)dataBuffer.Length, dataBuffer, sParam.freq, sParam.vol
                    , sParam.m_inFilter1, sParam.m_outFilter1, sParam.m_inFilter2, sParam.m_outFilter2
                    , sParam.m_inFilter3, sParam.m_outFilter3, sParam.m_inFilter4, sParam.m_outFilter4
                    , sParam.m_inFilterUn, sParam.m_outFilterUn);
                calcedDataNum = 0;
                flickBuffer = new List<double>();
            }

            if (firstCalc && flickDataLength >= dataNumOfInit)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Main entry, called with successive sample ranges, and all outputs start as NaN. While
        /// initializing, or when the status is ready, pause, or run without a pending request,
        /// samples only feed InitCalcFlickInst. When the status is start or a request is pending,
        /// samples collect, and each full cycle runs the step analysis and GetPinst2. If a request
        /// is pending when a cycle ends, Pst over all collected Pinst values becomes the result and
        /// the collected values reset.
        /// </summary>
        public void CalcFlickInst(int chNo, long startNo, int dataNum, int vol, int freq, out double kf, out double ku, out double cf, out double pinstMax, out double instFlick
            , out double longFlick, out double dc, out double dmax, out double dTdt33, out List<double> pinstList, out bool switchUpdated, out bool switchAutoUpdated)
        {
            switchUpdated = false;
            switchAutoUpdated = false;
            kf = double.NaN;
            ku = double.NaN;
            cf = double.NaN;
            pinstMax = double.NaN;
            instFlick = double.NaN;
            longFlick = double.NaN;
            dTdt33 = double.NaN;
            dc = double.NaN;
            dmax = double.NaN;
            pinstList = new List<double>();
            FilterDataModel filterData = FilterDataModel.Instance;
            // Stored in a field because CalcDParaOnTime and CalcVirtualP0 read it.
            cutOff = filterData.GetCutoff(FilterType.fundWave, chNo);
            bool curShowSwitcherData = false;
            SwitchStatus curStatus = SwitchStatus.none;
            // Status and request flag are copied once under the lock, so the rest of the call
            // works on one consistent pair even if SetSwitchTestStatus runs in the meantime.
            lock (Switcher.lockObject)
            {
                curShowSwitcherData = this.needCalc;
                curStatus = this.status;
            }
            if (this.firstCalc || curStatus == SwitchStatus.ready
                || curStatus == SwitchStatus.pause
                || (curStatus == SwitchStatus.run && !curShowSwitcherData))
            {
                if(this.canCalcFlick)
                {
                    List<double> dataList = new List<double>();
                    List<double> freqDataList = new List<double>();
                    if (this.isVirtual)
                    {
                        CreateVirtualData(chNo, startNo, dataNum, vol, freq, out dataList);

                    }
                    else
                    {
                        GetData(chNo, startNo, dataNum, out dataList, out freqDataList);
                    }
                    if (InitCalcFlickInst(dataList, ref startNo, ref dataNum))
                    {
                        this.firstCalc = false;
                        this.flickDataLength = 0;
                        this.calcedDataNum = 0;
                    }
                }
            }
            else if(this.canCalcFlick && (curStatus == SwitchStatus.start || curShowSwitcherData))
            {
                List<double> dataList = new List<double>();
                List<double> freqDataList = new List<double>();
                if (this.isVirtual)
                {
                    CreateVirtualData(chNo, startNo, dataNum, vol, freq, out dataList);
                    // For virtual data, the built signal also serves as the fundamental-wave input
                    // for crossing detection.
                    freqDataList = dataList;
                }
                else
                {
                    GetData(chNo, startNo, dataNum, out dataList, out freqDataList);
                }

                int num = dataList.Count;
                flickBuffer.AddRange(dataList);
                freqFlickBuffer.AddRange(freqDataList);
                DParamBuffer.AddRange(dataList);

                calcedDataNum += num;
                flickDataLength += num;

                // dataNum and startNo move past the raw indexes used, so that the recursive call
                // below can see any part of the range that is left.
                dataNum -= num * this.stepNum;
                startNo += num * this.stepNum;

                // Example: with sampleRate 10000, a cycle closes after 10000 decimated samples.
                if (calcedDataNum == dataNumPerCyc)
                {
                    CalcDParaOnTime(vol, freq, DParamBuffer.ToArray(), freqFlickBuffer.ToArray(), ref rFreqList, ref rList, ref isSteady
                        , ref tmpRms, ref tmpTimes, ref tmpSteady
                        , ref tmpDc, ref firstDc, ref tmpDmax
                        , ref tmpTimes33, ref maxTimes33
                        , ref maxRms, ref minRms);
                    double[] dataBuffer = flickBuffer.ToArray();
                    double[] pinstData = new double[dataBuffer.Length];
                    PQAnalyzerProxy.GetPinst2(dataBuffer, (uint)dataBuffer.Length, pinstData, sParam.freq, sParam.vol
                        , sParam.m_inFilter1, sParam.m_outFilter1, sParam.m_inFilter2, sParam.m_outFilter2
                        , sParam.m_inFilter3, sParam.m_outFilter3, sParam.m_inFilter4, sParam.m_outFilter4
                        , sParam.m_inFilterUn, sParam.m_outFilterUn);

                    this.fpstData.AddRange(pinstData.ToList());

                    // For virtual tests, this reports once at least tp * sampleRate samples have
                    // built up since the last result, for example 60 * 10000 = 600000.
                    if (isVirtual && this.flickDataLength >= tp * sampleRate)
                    {
                        switchAutoUpdated = true;
                    }

                    this.calcedDataNum = 0;
                    this.flickBuffer = new List<double>();
                    this.DParamBuffer = new List<double>();
                    this.freqFlickBuffer = new List<double>();
                    if (curShowSwitcherData)
                    {
                        lock (Switcher.lockObject)
                        {
                            // The request is cleared as soon as it is served, so one run status
                            // yields one result.
                            this.needCalc = false;
                        }
                        double[] fpstDataBuffer = this.fpstData.ToArray();
                        double pst = double.NaN;
                        PQAnalyzerProxy.GetPst(fpstDataBuffer, (uint)this.fpstData.Count, ref pst);
                        if(!double.IsNaN(pst))
                        {
                            switchUpdated = true;
                            pinstMax = fpstDataBuffer.Max();
                            dc = this.tmpDc;
                            dmax = this.tmpDmax;
                            if (this.tmpTimes33 > maxTimes33)
                                maxTimes33 = this.tmpTimes33;
                            // Scales the largest over-tmax sample count by 1000 /
                            // FlickerBaseSampleRate.
                            dTdt33 = this.maxTimes33 * (1000.0 / CommonParams.FlickerBaseSampleRate);
                            if (this.isVirtual)
                            {
                                // Example: a Pst of 0.5 with SkSnRate 20 gives cf 10. With tp 60,
                                // 60^0.31 is about 3.56, so kf is about 0.274.
                                cf = this.flickSet.VirtualFlickTestList[virIndex].SkSnRate.Value * pst;
                                kf = cf * System.Math.Pow(tp, 0.31) / 130.0;
                                if (!double.IsNaN(this.maxRms) && !double.IsNaN(this.minRms))
                                {
                                    // Uses the RMS range from CalcDParaOnTime. It stays NaN if no
                                    // range was recorded.
                                    ku = System.Math.Sqrt(3.0) * (this.maxRms - this.minRms) / flickSet.VirtualFlickTestList[virIndex].RatedU * this.flickSet.VirtualFlickTestList[virIndex].SkSnRate.Value;
                                }
                            }
                            // After a result, the over-tmax counters, tmpDc, tmpDmax and the RMS
                            // range restart. isSteady, tmpSteady and firstDc keep their state.
                            this.tmpTimes33 = 0.0;
                            this.maxTimes33 = 0.0;
                            this.tmpDc = 0.0;
                            this.tmpDmax = 0.0;
                            this.maxRms = double.NaN;
                            this.minRms = double.NaN;
                            instFlick = pst;
                            // The pre values become the fallback returned by later calls that
                            // produce no result.
                            this.preInstFlickValue = instFlick;
                            this.prePinstMax = pinstMax;
                            this.preDc = dc;
                            this.preDmax = dmax;
                            this.preDt33 = dTdt33;
                            this.preKf = kf;
                            this.preKu = ku;
                            this.preCf = cf;
                        }
                        // flickDataLength and fpstData restart whenever a request is served, even
                        // when Pst is NaN.
                        this.flickDataLength = 0;
                        this.fpstData = new List<double>();
                    }
                }
                // If any of the range is left after this pass, a recursive call processes it. Its
                // outputs are thrown away, but any result it produces still reaches the caller
                // through the pre values used below.
                if (dataNum > 0 && num > 0)
                {
                    double tmpKf = 0.0;
                    double tmpKu = 0.0;
                    double tmpCf = 0.0;
                    double tmpPinstMax = 0.0;
                    double tmpInstFlick = 0.0;
                    double tmpDc = 0.0;
                    double tmpDmax = 0.0;
                    double tmpDt33 = 0.0;
                    List<double> tmpList = new List<double>();
                    bool tmpUpdate = false;
                    bool tmpAutoUpdate = false;
                    this.CalcFlickInst(chNo, startNo, dataNum, vol, freq, out tmpKf, out tmpKu, out tmpCf, out tmpPinstMax, out tmpInstFlick, out tmpDt33, out tmpDc, out tmpDmax, out tmpDt33
                        , out tmpList, out tmpUpdate, out tmpAutoUpdate);

                }
            }


            // Each output that is still NaN falls back to the last stored result. Before the first
            // result, these fallbacks are NaN as well.
            if (double.IsNaN(instFlick))
                instFlick = preInstFlickValue;
            if (double.IsNaN(pinstMax))
                pinstMax = prePinstMax;
            if (double.IsNaN(dc))
                dc = preDc;
            if (double.IsNaN(dmax))
                dmax = preDmax;
            if (double.IsNaN(dTdt33))
                dTdt33 = preDt33;
            if (double.IsNaN(kf))
                kf = preKf;
            if (double.IsNaN(ku))
                ku = preKu;
            if (double.IsNaN(cf))
                cf = preCf;
        }

    }
}
