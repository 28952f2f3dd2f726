/*
 * Turns filtered voltage and current samples into per-element power readings, energy integrals,
 * wiring totals and harmonic results, one analysis cycle at a time. A caller runs Setup, InitAvg
 * and SetFunctionList, then calls AnalyzeData once per cycle. AnalyzeData prepares each element's
 * zero crossings, frequencies and lead flag, reads the sample windows, computes power and
 * averages, integrates energy, forms the wiring totals and then the harmonics. Energy totals carry
 * over between cycles in lastData and lastSigmaData, under the inteStatus state that
 * SetIntegrateStatus, IntegrateInit and IntegrateEnd move along. Per-channel work runs on parallel
 * tasks, which are joined before any result is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MelviRix.Power.Base;
using MelviRix.LibPQAnalyzerProxy;
using MelviRix.Osci;
using MelviRix.Log;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// IntegralStatus事件委派
    /// </summary>
    /// <param name="intergralStatus"></param>
    public delegate void IntegralStatusEventHandler(IntegrateStatus intergralStatus);

    /// <summary>
    /// Keeps the Setup configuration plus state carried from cycle to cycle: integration
    /// accumulators, the chosen IEC nominal frequency, averaging objects and the integration
    /// status. Every AnalyzeData call reads and updates that state, so the cycles of one
    /// measurement must pass through the same instance in order.
    /// </summary>
    public class PowerAnalyzer
    {
        /// <summary>
        /// 积分状态事件
        /// </summary>
        public IntegralStatusEventHandler IntegralStatusEvent; 

        /// <summary>
        /// 是否IHF模块
        /// </summary>
        private bool isIHF = false;

        /// <summary>
        /// Number of interharmonic entries smoothed per element in the IEC branch of
        /// CalcHarmonicByTask. CalcHarmonicFun reads the same CommonParams value into a local of
        /// the same name.
        /// </summary>
        private int inter5HzCnt = CommonParams.Inter5HzCnt;

        /// <summary>
        /// 分析参数
        /// </summary>
        private AnalyzeParam param;

        /// <summary>
        /// 系统设定
        /// </summary>
        private SystemElement system;

        /// <summary>
        /// 元素设定列表
        /// </summary>
        private List<ProjectElementSetting> elements;

        /// <summary>
        /// 功能设定
        /// </summary>
        private FunctionSettingDataModel functionList;

        /// <summary>
        /// 显示设定
        /// </summary>
        private MonitorSetModel monitorSet;

        /// <summary>
        /// 积分状态
        /// </summary>
        private IntegrateStatus inteStatus;

        /// <summary>
        /// 积分开始时间
        /// </summary>
        private DateTime inteStartTime;

        /// <summary>
        /// 积分时间
        /// </summary>
        private double iTime;

        /// <summary>
        /// 间隔时间
        /// </summary>
        private double realInterval;

        /// <summary>
        /// 上次数据
        /// </summary>
        private PowerItem[] lastData;

        /// <summary>
        /// SigmaEle上次数据 
        /// </summary>
        private PowerItem[] lastSigmaData;

        /// <summary>
        /// 自动积分终了时间
        /// </summary>
        private int interAutoTime;
    
        /// <summary>
        /// Shared singleton holding the previous raw and smoothed values that Smooth and the
        /// 3-second buffers work from. CalcHarmonicByTask receives it by ref and writes new entries
        /// into it in every IEC cycle.
        /// </summary>
        private SmoothData smooth = SmoothData.Instance;
        /// <summary>
        /// Replaced by the argument at the start of every AnalyzeData call. PrepareCalc reads
        /// samples, cutoffs and the interval from this field, not from a parameter, so Prepare must
        /// run after that assignment.
        /// </summary>
        private FilterDataModel filterData = FilterDataModel.Instance;
        /// <summary>
        /// Decided once, on the first analysis (analyzedTimes == 0), from element 0. It is then
        /// reused for every later cycle and copied into each result's FreqMode.
        /// </summary>
        private int freqMode = 50; //IEC设定模式下的标称频率：50Hz、60Hz
        /// <summary>
        /// Per-element, per-wiring and per-harmonic averaging state. Its slots are only usable
        /// after InitAvg has run its Setup with the system and monitor settings.
        /// </summary>
        private AverageItem avgData = new AverageItem();
        /// <summary>
        /// Harmonic settings passed to InitAvg. CalcHarmonicByTask reads IsCalcHarm here, by
        /// absolute element index, before it averages an element's harmonics.
        /// </summary>
        private ObservableCollection<HarmonicGroupDataModel> harmSetting = new ObservableCollection<HarmonicGroupDataModel>();

        /// <summary>
        /// Leaves param and system null, so Setup must run before AnalyzeData. Integration starts
        /// in STOP, which IntegrateInit treats as "clear the accumulators".
        /// </summary>
        public PowerAnalyzer()
        {
            param = null;
            system = null;
            elements = new List<ProjectElementSetting>();   
            monitorSet = new MonitorSetModel();
            inteStatus = IntegrateStatus.STOP;
        }

        /// <summary>
        /// 分析器初始化
        /// </summary>
        /// <param name="param"></param>
        /// <param name="system"></param>
        /// <param name="elementSetting"></param>
        public bool Setup(AnalyzeParam param, SystemElement system, List<ProjectElementSetting> elementSetting, MonitorSetModel mointorSet, bool isIHF = false)
        {
            // Stores the configuration and derives the auto-integration duration in seconds. For
            // example, InteHour "1", InteMinute "30" and InteSecond "15" give 3600 + 1800 + 15 =
            // 5415. int.Parse throws on text that is not a whole number, so all three fields must
            // hold integers.
            this.isIHF = isIHF;
            this.param = param;
            this.system = system;
            elements = elementSetting;
            monitorSet = mointorSet;
            interAutoTime = int.Parse(mointorSet.InteHour) * 60 * 60 + int.Parse(mointorSet.InteMinute) * 60 + int.Parse(mointorSet.InteSecond);
            // Creates one energy accumulator per configured element. CalcIntegrate adds each
            // cycle's increments onto these, and IntegrateInit replaces them when integration is
            // cleared.
            lastData = new PowerItem[elements.Count];
            for (int i = 0; i < elements.Count; i++)
            {
                lastData[i] = new PowerItem();
            }

            // Sigma accumulators are indexed like system.SigmaElementData, which matches the
            // sigmaIndex that CreateChNoList reports. CalcSigmaData receives one slot by ref.
            lastSigmaData = new PowerItem[system.SigmaElementData.Count];
            for (int i = 0; i < system.SigmaElementData.Count; i++)
            {
                lastSigmaData[i] = new PowerItem();
            }

            // Initialises the native harmonic library and reports success only when the call
            // returns 0.
            return PQAnalyzerProxy.harmonic_Init(MelviRix.Power.Base.CommonFunc.GetUnixTime(CommonParams.IPQCreatedDate)) == 0;
        }

        /// <summary>
        /// Must follow Setup, because avgData.Setup reads the system and monitorSet fields that
        /// Setup stores. The same collection is kept for the IsCalcHarm checks made during harmonic
        /// averaging.
        /// </summary>
        public void InitAvg(ObservableCollection<HarmonicGroupDataModel> harmSetting)
        {
            this.harmSetting = harmSetting;
            avgData.Setup(system, monitorSet, harmSetting);
        }

        /// <summary>
        /// Required before AnalyzeData. GetHarmSynChannel and the harmonic steps index
        /// functionList.ListHarmonicGroup by element, so a list that was never set throws on the
        /// first cycle that has data.
        /// </summary>
        public void SetFunctionList(FunctionSettingDataModel functions)
        {
            this.functionList = functions;
        }

        /// <summary>
        /// 积分状态设定
        /// </summary>
        /// <param name="status"></param>
        public void SetIntegrateStatus(IntegrateStatus status)
        {
            // The new status takes effect at the next IntegrateInit inside AnalyzeData. START and
            // RESET both re-read the duration from monitorSet, so a changed hour, minute or second
            // setting applies. Any other status, OVERLOAD included, is only stored.
            inteStatus = status;

            if(status == IntegrateStatus.START)
            {
                inteStartTime = DateTime.Now;
                // START records the start time and reloads the duration. The accumulated
                // integration time itself is resumed later by IntegrateInit from element 0's
                // stored total.
                ReFreshInteSetting();
            }
            else if(status == IntegrateStatus.RESET)
            {
                ReFreshInteSetting();
            }
        }

        /// <summary>
        /// 测量分析
        /// </summary>
        /// <param name="data"></param>
        public void AnalyzeData(FilterDataModel filterData, MonitorSetModel monitorSet, long startNo, int dataNum, long analyzedTimes, int[] lastMaxFreqs, out AnalyzeData data,
            ref DateTime analyzeTime, int retainCnt = 0)
        {
            // Leaves data null when the filter holds no channels (TagNum 0). Otherwise it builds a
            // result, fills it group by group and advances analyzeTime by one interval.
            this.filterData = filterData;
            data = null;
            // Set by CreateChNoList to the sigma element whose wiring starts at the current group.
            // It keeps its last value across later groups.
            int sigmaIndex = 0;

            if (filterData.TagNum > 0)
            {
                data = new AnalyzeData(system, param, monitorSet, filterData, functionList, isIHF);
                try
                {
                    // Prepare fills each element's source in place. If it throws, the exception is
                    // logged, earlier elements keep their filled sources, later ones keep the ones
                    // the result was built with, and the cycle continues.
                    data = this.Prepare(data, startNo, dataNum, lastMaxFreqs);

                }
                catch (Exception ex)
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("prepare：{0}", ex.ToString()));
                }
                

                //同期源选择时间长
                for (int i = 0; i < elements.Count; i++)
                {
                    // For each element, attaches the cycle and harmonic synchronisation sources
                    // and extracts one waveform period. Harmonic synchronisation reads
                    // functionList, so SetFunctionList must already have run.
                    ChannelDataSourse sourse = GetSynChannel(i, data);

                    data.ElementSourseArr[i].SetSynchronization(sourse);

                    ChannelDataSourse harmSourse = GetHarmSynChannel(i, data);

                    data.ElementSourseArr[i].SetHarmSynchronization(harmSourse);

                    // startNo - 5 matches the five leading samples that PrepareCalc gave to
                    // CalcCycleInfo. This keeps zero-point offsets aligned with absolute sample
                    // numbers.
                    data.ElementSourseArr[i].PeriodWaveData = GetPeriodWaveData(filterData, data, i, startNo - 5);

                    // The nominal frequency is taken from element 0 on the first analysis only.
                    // With IecMode 0 it is detected: a harmonic sync frequency of 59.8 Hz gives 60
                    // and 50.2 Hz gives 50. Any other IecMode value is used as the frequency
                    // itself.
                    if(param.IsIECMode && analyzedTimes == 0 && i == 0)
                    {
                        if(param.IecMode == 0)
                        {
                            if(harmSourse.Freq >= 55)
                            {
                                freqMode = 60;
                            }
                            else
                            {
                                freqMode = 50;
                            }
                        }
                        else
                        {
                            freqMode = param.IecMode;
                        }
                    }
                }

                // Applies the frequency fixed on the first cycle to every later result, because it
                // is never re-evaluated.
                data.FreqMode = freqMode;

                // Interval in seconds used for time and energy integration. In IEC mode it
                // multiplies CommonDevParams.Interval by the number of samples from startNo to
                // element 0's EndDataNo; for example 2000 × 0.0001 gives 0.2. Otherwise
                // AnalyzeInterval is in milliseconds, so 200 gives 0.2.
                if (param.IsIECMode)
                {
                    realInterval = CommonDevParams.Interval * (data.ElementSourseArr[0].EndDataNo - startNo); //实际积分间隔
                }
                else
                {
                    realInterval = param.AnalyzeInterval / 1000.0; //实际积分间隔
                }

                // IntegrateInit runs once per cycle, before any element. This settles iTime and
                // the status before CalcIntegrate and CalcSigmaData read them.
                if (analyzedTimes >= 0)
                {
                    IntegrateInit();

                    int e = 0;
                    int elementX = 1;
                    // Walks elements in groups. e advances by the size CreateChNoList returns (1,
                    // 2 or 3), so elements that belong to another element's wiring are never
                    // processed on their own. An invalid element advances e by one after its
                    // outputs are cleared.
                    while (e < system.ElementData.Count)
                    {
                        int deltaType = 0;

                        // Valid elements may pull in the next one or two elements. Invalid ones
                        // are handled singly in the else branch.
                        Element element = system.GetElement(e);
                        if (element.IsElementValid())
                        {                       
                            List<int> voltageChNoList = new List<int>();
                            List<int> currentChNoList = new List<int>();

                            // Builds the channel lists for the whole group starting at e. Index 0
                            // of each list is element e, and later entries are the following
                            // elements.
                            elementX = CreateChNoList(element, e, ref sigmaIndex, ref deltaType, out voltageChNoList, out currentChNoList);

                            List<List<double>> wiringVoltageList = new List<List<double>>();
                            List<List<double>> wiringCurrentList = new List<List<double>>();

                            List<List<double>> integVoltageList = new List<List<double>>();
                            List<List<double>> integCurrentList = new List<List<double>>();

                            // Non-IEC cycles integrate over the requested window startNo..startNo
                            // + dataNum − 1. IEC cycles use the synchronised cycle window, so
                            // analysis and integration read the same samples.
                            long startpoint = startNo;
                            long endpoint = startNo + dataNum - 1;

                            if (param.IsIECMode)
                            {
                                startpoint = data.ElementSourseArr[e].StartDataNo; //同期源的起始采样序号，为连续获取数据做准备
                                endpoint = data.ElementSourseArr[e].EndDataNo;     //同期源的结束采样序号，为连续获取数据做准备
                            }

                            // Returns, per channel, the analysis window (StartDataNo..EndDataNo)
                            // used for power values and the integration window used for energy.
                            // Both come from the WIRING filter stage.
                            GetDataPointsListByTask(filterData, voltageChNoList, currentChNoList, startpoint, endpoint, data.ElementSourseArr[e].StartDataNo, data.ElementSourseArr[e].EndDataNo, out wiringVoltageList,
                                out wiringCurrentList, out integVoltageList, out integCurrentList);

                            // Holds the voltages and currents derived from the wiring type, built
                            // from the raw group samples. CalcPower needs them for type 3, and
                            // CalcDeltaList later turns them into rms and mean values.
                            DeltaItem deltaItem = new DeltaItem();
                            deltaItem.DeltaType = deltaType;

                            // Must run before CalcPower, because type 3 power is computed from the
                            // derived phase voltages this fills.
                            CalcDeltaItem(wiringVoltageList, wiringCurrentList, ref deltaItem);

                            //***********************功率计算***********************//
                            List<PowerItem> powerItems = new List<PowerItem>();
                            // powerItems holds one entry per element of the group, in channel-list
                            // order, so powerItems[i] belongs to element e + i.
                            CalcPower(e, deltaItem, wiringVoltageList, wiringCurrentList, out powerItems);

                            for (int i = 0; i < powerItems.Count; i++)
                            {
                                data.Powers[e + i].p.UFreq = data.ElementSourseArr[e+i].UDataSourse.FreqIns;
                                data.Powers[e + i].p.IFreq = data.ElementSourseArr[e+i].IDataSourse.FreqIns;
                                data.Powers[e + i].p.fPLL = data.ElementSourseArr[e+i].PLLFreq;

                                // The frequencies are also written onto powerItems, because the
                                // assignment of powerItems[i] into data.Powers further down
                                // replaces that slot's object. Only values carried on powerItems
                                // survive it.
                                powerItems[i].UFreq = data.ElementSourseArr[e + i].UDataSourse.FreqIns;
                                powerItems[i].IFreq = data.ElementSourseArr[e + i].IDataSourse.FreqIns;
                                powerItems[i].fPLL = data.ElementSourseArr[e + i].PLLFreq;
                            }

                            //计算均值
                            for (int i = 0; i < powerItems.Count; i++)
                            {
                                // AvgType 1 selects exponential and 2 linear averaging, while 0
                                // leaves the averages untouched. The averaged values are only
                                // shown later when AvgType is not 0.
                                if(monitorSet.AvgType == 1)
                                {
                                    avgData.ElementValues[e + i] = avgData.ElementItems[e + i].CalcExpAvg(powerItems[i]);
                                }
                                else if(monitorSet.AvgType == 2)
                                {
                                    avgData.ElementValues[e + i] = avgData.ElementItems[e + i].CalcLinAvg(powerItems[i]);
                                }
                            }


                            for (int i = 0; i < powerItems.Count; i++)
                            {
                                // Reactive power is sqrt(S² − P²), clamped to 0 when S comes out
                                // below P. For S = 100 and P = 80 it gives 60. The sign is applied
                                // afterwards from the lead flag.
                                if (powerItems[i].ApparentPow < powerItems[i].ActivePow)
                                {
                                    powerItems[i].ReactivePow = 0;
                                }
                                else
                                {
                                    powerItems[i].ReactivePow = System.Math.Sqrt(powerItems[i].ApparentPow * powerItems[i].ApparentPow - powerItems[i].ActivePow * powerItems[i].ActivePow);
                                }

                                // Averaged apparent power is rebuilt from the averaged voltage and
                                // current according to the element's SFunction: 0 uses Urms ×
                                // Irms, 1 uses Umn × Irms, 2 uses Umn × Imn and 3 uses Udc × Idc.
                                // Any other value keeps the averaged S as it is.
                                if (monitorSet.AvgType != 0)
                                {
                                    if (elements[e+i].SFunction == 0)
                                    {
                                        avgData.ElementValues[e + i].ApparentPow = avgData.ElementValues[e + i].Urms * avgData.ElementValues[e + i].Irms;
                                    }
                                    else if (elements[e + i].SFunction == 1)
                                    {
                                        avgData.ElementValues[e + i].ApparentPow = avgData.ElementValues[e + i].Umn * avgData.ElementValues[e + i].Irms;
                                    }
                                    else if (elements[e + i].SFunction == 2)
                                    {
                                        avgData.ElementValues[e + i].ApparentPow = avgData.ElementValues[e + i].Umn * avgData.ElementValues[e + i].Imn;
                                    }
                                    else if (elements[e + i].SFunction == 3)
                                    {
                                        avgData.ElementValues[e + i].ApparentPow = avgData.ElementValues[e + i].Udc * avgData.ElementValues[e + i].Idc;
                                    }
                                    
                                    if(avgData.ElementValues[e + i].ApparentPow < avgData.ElementValues[e + i].ActivePow)
                                    {
                                        avgData.ElementValues[e + i].ReactivePow = 0;
                                    }
                                    else
                                    {
                                        avgData.ElementValues[e + i].ReactivePow = System.Math.Sqrt(avgData.ElementValues[e + i].ApparentPow * avgData.ElementValues[e + i].ApparentPow - avgData.ElementValues[e + i].ActivePow * avgData.ElementValues[e + i].ActivePow);
                                    }
                                }
                               
                                // From here on, data.Powers[e + i].p and powerItems[i] are the
                                // same object (PowerItem is a class), so writes through either are
                                // seen by both, including by CalcIntegrate and CalcSigmaData.
                                data.Powers[e+i].p = powerItems[i];
                                data.Powers[e + i].p.IsLead = data.ElementSourseArr[e + i].IsLead;

                                // A leading element gets negative reactive power. A NaN or zero
                                // apparent power leaves the sign alone.
                                if (data.Powers[e + i].p.IsLead && !double.IsNaN(data.Powers[e + i].p.ApparentPow) && data.Powers[e + i].p.ApparentPow != 0)
                                {
                                    data.Powers[e + i].p.ReactivePow *= -1;
                                }

                                // Power factor is P/S. Values above 1 up to 2 are clamped to 1,
                                // and larger ones become NaN. The phase is acos(PF) in degrees,
                                // made negative unless the element leads: P = 80 and S = 100 give
                                // PF 0.8 and phase −36.87 for a lagging element.
                                double pf = data.Powers[e + i].p.ActivePow / data.Powers[e + i].p.ApparentPow;

                                if (pf > 1.0 && pf <= 2.0)
                                {
                                    pf = 1.0;
                                }
                                else if (pf > 2.0)
                                {
                                    pf = double.NaN;
                                }

                                double phase = double.NaN;
                                if (!double.IsNaN(pf))
                                {   
                                    phase = System.Math.Acos(pf) * 180 / System.Math.PI;

                                    if (!double.IsNaN(phase) && phase != 0 && !data.Powers[e + i].p.IsLead)
                                    {
                                        phase *= -1;
                                    }
                                }

                                data.Powers[e + i].p.PF = pf;
                                data.Powers[e + i].p.Phase = phase;

                                // Applies the same sign, power factor and phase rules to the
                                // averaged values, using this cycle's instantaneous lead flag.
                                if (monitorSet.AvgType != 0)
                                {      
                                    if (data.Powers[e + i].p.IsLead && !double.IsNaN(avgData.ElementValues[e + i].ReactivePow) && avgData.ElementValues[e + i].ReactivePow != 0)
                                    {
                                        avgData.ElementValues[e + i].ReactivePow *= -1;
                                    }

                                    double pfAvg = avgData.ElementValues[e + i].ActivePow / avgData.ElementValues[e + i].ApparentPow;

                                    if (pfAvg > 1.0 && pfAvg <= 2.0)
                                    {
                                        pfAvg = 1.0;
                                    }
                                    else if (pfAvg > 2.0)
                                    {
                                        pfAvg = double.NaN;
                                    }

                                    double phaseAvg = double.NaN;
                                    if (!double.IsNaN(pfAvg))
                                    {
                                        phaseAvg = System.Math.Acos(pfAvg) * 180 / System.Math.PI;

                                        if (!double.IsNaN(phaseAvg) && phaseAvg != 0 && !data.Powers[e + i].p.IsLead)
                                        {
                                            phaseAvg *= -1;
                                        }
                                    }

                                    avgData.ElementValues[e + i].PF = pfAvg;
                                    avgData.ElementValues[e + i].Phase = phaseAvg;
                                }

                                // IEC mode only. Smoothed P and PF come from CommonFunc.Smooth,
                                // which is given the new value and the element's stored previous
                                // raw and smoothed values in the shared SmoothData.
                                if (param.IsIECMode)
                                {
                                    double tvalue = 0.0;

                                    Smooth(data.Powers[e + i].p.ActivePow, smooth.ElementData[e + i].LastP, smooth.ElementData[e + i].LastPt, out tvalue);
                                    data.Powers[e + i].p.Pt = tvalue;

                                    Smooth(data.Powers[e + i].p.PF, smooth.ElementData[e + i].LastPF, smooth.ElementData[e + i].LastPFt, out tvalue);
                                    data.Powers[e + i].p.PFt = tvalue;
                                }
                            }


                            // Runs after the reactive sign and PF steps, so integration sees this
                            // cycle's final S and Q. It runs before averaged values are copied in,
                            // so energy is integrated from unaveraged readings.
                            List<PowerItem> integPowerItems = new List<PowerItem>();
                            CalcIntegrate(e, powerItems, data.ElementSourseArr, integVoltageList, integCurrentList, ref data, out integPowerItems);

                            //如果是三角形接线或者星形接线，则计算三相总计值
                            if (deltaType != 0)
                            {
                                // Wiring totals are only formed when CreateChNoList matched a
                                // sigma element (deltaType 0 means a lone element). sigmaIndex
                                // then picks the sigma result slot and its accumulator in
                                // lastSigmaData.
                                SigmaPowerData sdata = new SigmaPowerData();

                                // Fills the rms and mean values of the derived wiring quantities.
                                // When averaging is on, they are then averaged into the sigma slot
                                // of avgData.
                                CalcDeltaList(ref deltaItem);

                                //计算Delta均值
                                if (monitorSet.AvgType != 0)
                                {
                                    if (monitorSet.AvgType == 1)
                                    {
                                        avgData.DeltaItems[sigmaIndex].CalcExpAvg(deltaItem);
                                    }
                                    else if (monitorSet.AvgType == 2)
                                    {
                                        avgData.DeltaItems[sigmaIndex].CalcLinAvg(deltaItem);
                                    }
                                }

                                sdata.delta = deltaItem;

                                // Sums power and energy over the group's powerItems. It must run
                                // before the averaged values are copied into data.Powers, because
                                // those objects are shared with powerItems.
                                CalcSigmaData(powerItems, deltaItem, integPowerItems, wiringVoltageList, wiringCurrentList, data.ElementSourseArr, e, ref sdata, ref lastSigmaData[sigmaIndex]);
                                data.SigmaPowers[sigmaIndex] = sdata;
                            }


                            // With averaging on, the displayed element values are replaced by the
                            // averaged ones. This also changes powerItems, which is why it comes
                            // after integration and the wiring totals.
                            if (monitorSet.AvgType != 0)
                            {
                                for (int i = 0; i < powerItems.Count; i++)
                                {

                                    data.Powers[e + i].p.Urms = avgData.ElementValues[e + i].Urms;
                                    data.Powers[e + i].p.Umn = avgData.ElementValues[e + i].Umn;
                                    data.Powers[e + i].p.Udc = avgData.ElementValues[e + i].Udc;
                                    data.Powers[e + i].p.Uac = avgData.ElementValues[e + i].Uac;
                                    data.Powers[e + i].p.Irms = avgData.ElementValues[e + i].Irms;
                                    data.Powers[e + i].p.Idc = avgData.ElementValues[e + i].Idc;
                                    data.Powers[e + i].p.Iac = avgData.ElementValues[e + i].Iac;
                                    data.Powers[e + i].p.Imn = avgData.ElementValues[e + i].Imn;
                                    data.Powers[e + i].p.ActivePow = avgData.ElementValues[e + i].ActivePow;
                                    data.Powers[e + i].p.ReactivePow = avgData.ElementValues[e + i].ReactivePow;
                                    data.Powers[e + i].p.ApparentPow = avgData.ElementValues[e + i].ApparentPow;
                                    data.Powers[e + i].p.PF = avgData.ElementValues[e + i].PF;
                                    data.Powers[e + i].p.Phase = avgData.ElementValues[e + i].Phase;
                                    data.Powers[e + i].p.UFreq = avgData.ElementValues[e + i].UFreq;
                                    data.Powers[e + i].p.IFreq = avgData.ElementValues[e + i].IFreq;
                                    data.Powers[e + i].p.fPLL = avgData.ElementValues[e + i].PllFreq;
                                }
                            }

                            //***********************谐波计算***********************//
                            if (data.ElementSourseArr[e].HarmStartNo < data.ElementSourseArr[e].HarmEndNo)
                            {
                                // Harmonics run only for a non-empty harmonic window. The window
                                // is read from the HARMONIC filter stage, separately from the
                                // power window.
                                List<List<double>> wiringHarmVoltageList = new List<List<double>>();
                                List<List<double>> wiringHarmCurrentList = new List<List<double>>();

                                GetHarmDataPoitList(filterData, voltageChNoList, currentChNoList, data.ElementSourseArr[e].HarmStartNo, data.ElementSourseArr[e].HarmEndNo, out wiringHarmVoltageList, out wiringHarmCurrentList);
                                // Fills the harmonic results into the same result object. It may
                                // also overwrite each element's Phase with the fundamental phase
                                // and flip ReactivePow to the sign of the fundamental reactive
                                // power.
                                data = CalcHarmonicByTask(filterData, e, sigmaIndex, deltaType, voltageChNoList, currentChNoList, wiringHarmVoltageList, wiringHarmCurrentList, data, ref smooth);
                            }

                            e += elementX;

                        }
                        else //无效输入元素，功率谐波清空
                        {
                            // An invalid element reports NaN powers and no harmonic arrays.
                            data.Powers[e].p.ActivePow = double.NaN;
                            data.Powers[e].p.ApparentPow = double.NaN;
                            data.Powers[e].p.ReactivePow = double.NaN;

                            // Harmonic and interharmonic arrays may be absent from the result, so
                            // each is checked before it is cleared.
                            if(data.Harmonics != null)
                            {
                                data.Harmonics[e].U = null;
                                data.Harmonics[e].I = null;
                            }

                            if (data.InterHarmonics != null)
                            {
                                data.InterHarmonics[e].U5 = null;
                                data.InterHarmonics[e].I5 = null;
                            }

                            // Resets only the sigma harmonic entries whose wiring starts at this
                            // element. The null check sits in the loop condition, so nothing runs
                            // when the result has no sigma harmonics.
                            for (int k = 0; data.SigmaHarmonics != null && k < system.SigmaElementData.Count; k++)
                            {
                                if (system.GetSigmaElement(k).EAIndex == e)
                                {
                                    data.SigmaHarmonics[k] = new SigmaHarmonicData(param.IsIECMode);
                                }
                            }  

                            e++; 
                        }            
                    }

                    // Status changes (repeat, done, overload event) are decided once per cycle,
                    // after all elements, from the finished result.
                    IntegrateEnd(data, analyzeTime);

                    // analyzeTime is passed by ref, so the caller's clock moves one interval per
                    // cycle. IntegrateEnd saw the value from before this step.
                    analyzeTime = analyzeTime.AddSeconds(realInterval);
                }
            }
        }

        #region 计算准备
        /// <summary>
        /// AnalyzeData计算前准备
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startNo"></param>
        /// <param name="dataNum"></param>
        /// <param name="lastMaxFreqs"></param>
        /// <returns></returns>
        private AnalyzeData Prepare(AnalyzeData data, long startNo, int dataNum, int[] lastMaxFreqs)
        {
            // elements.Count must not exceed the length of ElementSourseArr, since each element
            // indexes its own source slot.
            for (int i = 0; i < elements.Count; i++)
            {
                int index = i;
                // Copy() gives PrepareCalc its own object to fill, and the slot is then pointed at
                // that filled copy.
                ElementDataSourse sourse = data.ElementSourseArr[index].Copy();

                data.ElementSourseArr[i] = PrepareCalc(sourse, startNo, dataNum, lastMaxFreqs, index);
            }

            return data;
        }

        /// <summary>
        /// 计算准备方法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="param"></param>
        /// <param name="startDataNo"></param>
        /// <param name="dataNum"></param>
        /// <returns></returns>
        private ElementDataSourse PrepareCalc(ElementDataSourse data, long startNo, int dataNum, int[] lastMaxFreqs, int elementIndex)
        {
            // Fills the copied source with instant frequency, cycle information, cutoffs and the
            // lead flag for element elementIndex, then returns it.
            Element element = system.GetElement(elementIndex);

            long startpoint = startNo;

            int uMaxfreq = 0;
            int iMaxfreq = 0;

            // Dividing by 1000 turns the real range into the deviation limit passed to
            // CalcFreqIns; for example 600000 gives 600.
            double uDevLimit = elements[elementIndex].URealRange / 1000.0;
            double iDevLimit = elements[elementIndex].IRealRange / 1000.0;

            // With the frequency filter on, both channels use the filter setting as their maximum
            // frequency. Otherwise lastMaxFreqs holds two entries per element, voltage at 2·i and
            // current at 2·i + 1, so element 1 reads indices 2 and 3.
            if (elements[elementIndex].IsFreqFilterOn)
            {
                uMaxfreq = elements[elementIndex].FreqFilter;
                iMaxfreq = elements[elementIndex].FreqFilter;
            }
            else
            {
                uMaxfreq = lastMaxFreqs[2 * elementIndex];
                iMaxfreq = lastMaxFreqs[2 * elementIndex + 1];
            }

            // Reads from five samples before startNo through startNo + dataNum − 1. The frequency
            // and cycle steps therefore get a short lead-in, and CalcCycleInfo receives startpoint
            // − 5 as the matching base.
            List<double> voltageList = filterData.GetCalcDataList(FilterType.VOLTAGE, element.U_ChIndex, startNo - 5, dataNum + 5);
            List<double> currentList = filterData.GetCalcDataList(FilterType.VOLTAGE, element.I_ChIndex, startNo - 5, dataNum + 5);

            // Cutoffs use the same two-per-element layout: voltage at 2·i and current at 2·i + 1.
            data.UDataSourse.FreqCutoff = filterData.GetCutoff(FilterType.VOLTAGE, elementIndex * 2);
            data.IDataSourse.FreqCutoff = filterData.GetCutoff(FilterType.VOLTAGE, elementIndex * 2 + 1);

            // The sample rate is passed as a rounded integer; an Interval of 0.00001 s gives
            // 100000.
            data.UDataSourse.CalcFreqIns(elements[elementIndex].IsFreqDCOff, uDevLimit, uMaxfreq, (int)System.Math.Round(1 / filterData.Interval), voltageList, false);
            data.IDataSourse.CalcFreqIns(elements[elementIndex].IsFreqDCOff, iDevLimit, iMaxfreq, (int)System.Math.Round(1 / filterData.Interval), currentList, false);

            data.UDataSourse.CalcCycleInfo((IECFreqModes)param.IecMode, startpoint - 5, param.IsIECMode, param.AnalyzeInterval, dataNum);
            data.IDataSourse.CalcCycleInfo((IECFreqModes)param.IecMode, startpoint - 5, param.IsIECMode, param.AnalyzeInterval, dataNum);

            // The lead/lag decision needs more than two zero points on both channels; otherwise
            // IsLead keeps the value in the copied source. When both first crossings are of the
            // same kind, current leads if its first crossing comes no later than the voltage's.
            // When they differ, comparing the two gaps picks the nearer pairing of crossings, and
            // the same "current no later" test is applied to that pair.
            if (data.UDataSourse.ZeroPointsCnt > 2 && data.IDataSourse.ZeroPointsCnt > 2)
            {
                if (data.UDataSourse.FirstZeroPointStatus == data.IDataSourse.FirstZeroPointStatus)
                {
                    data.IsLead = data.IDataSourse.ZeroPoints[0] <= data.UDataSourse.ZeroPoints[0];
                }
                else
                {
                    if ((data.IDataSourse.ZeroPoints[1] - data.UDataSourse.ZeroPoints[0]) > (data.UDataSourse.ZeroPoints[1] - data.IDataSourse.ZeroPoints[0]))
                    {
                        data.IsLead = data.IDataSourse.ZeroPoints[0] <= data.UDataSourse.ZeroPoints[1];
                    }
                    else
                    {
                        data.IsLead = data.IDataSourse.ZeroPoints[1] <= data.UDataSourse.ZeroPoints[0];
                    }
                }
            }

            return data;
        }
        #endregion

        #region 基本计算

        /// <summary>
        /// 计算均方根
        /// </summary>
        /// <param name="dataIn"></param>
        /// <returns></returns>
        private double CalcRms(double[] dataIn)
        {
            // Root mean square of all samples; {3, 4} gives sqrt(25 / 2) ≈ 3.54. An empty array
            // divides 0 by 0 and returns NaN.
            double rmsOut = 0.0;
            foreach (double data in dataIn)
            {
                rmsOut += data * data;
            }

            rmsOut /= dataIn.Length;
            rmsOut = System.Math.Sqrt(rmsOut);

            return rmsOut;
        }

        /// <summary>
        /// 计算平方和的平方根 (不除以点数)
        /// </summary>
        /// <param name="dataIn"></param>
        /// <returns></returns>
        private double CalcTotalRms(double[] dataIn)
        {
            // Like CalcRms but without dividing by the count, so {3, 4} gives 5. An empty array
            // gives 0.
            double rmsOut = 0.0;
            foreach (double data in dataIn)
            {
                rmsOut += data * data;
            }

            rmsOut = System.Math.Sqrt(rmsOut);
            return rmsOut;
        }

        /// <summary>
        /// Delegates to CommonFunc.Smooth. Callers pass the new value, its stored previous value
        /// and the stored previous smoothed value, and r receives the smoothed result.
        /// </summary>
        private void Smooth(double v, double lv, double lr, out double r)
        {
            CommonFunc.Smooth(v, lv, lr, out r);                
        }
            
        #endregion

        #region 功率计算

        /// <summary>
        /// 创建输入通道链表
        /// </summary>
        /// <param name="e"></param>
        /// <param name="eleIndex"></param>
        /// <param name="sigmaIndex"></param>
        /// <param name="deltaType"></param>
        /// <param name="voltageChNoList"></param>
        /// <param name="currentChNoList"></param>
        /// <returns></returns>
        private int CreateChNoList(Element e, int eleIndex, ref int sigmaIndex, ref int deltaType, out List<int> voltageChNoList, out List<int> currentChNoList)
        {
            // Element eleIndex always supplies the first voltage and current channel. The first
            // valid sigma element whose EAIndex equals eleIndex decides the wiring: 0 keeps one
            // element, 1 or 2 add element eleIndex + 1, and 3 or 4 add eleIndex + 1 and eleIndex +
            // 2. sigmaIndex and deltaType are written only on a match, and the returned count is
            // how far the caller advances.
            voltageChNoList = new List<int>();
            currentChNoList = new List<int>();

            voltageChNoList.Add(e.U_ChIndex);
            currentChNoList.Add(e.I_ChIndex);

            int elementX = 1;
            for (int k = 0; k < system.SigmaElementData.Count; k++)
            {
                SigmaElement sigma = system.GetSigmaElement(k);
                if (sigma.IsElementValid() && eleIndex == sigma.EAIndex)
                {
                    sigmaIndex = k;
                    deltaType = sigma.Wiring;

                    switch (sigma.Wiring)
                    {
                        case 0: 
                            elementX = 1;
                            break;
                        case 1:
                        case 2:

                            // Wirings 1 to 4 need the following elements to exist, so a wiring
                            // starting at the last element would index past the element list.
                            Element eTemp = system.GetElement(eleIndex + 1);

                            voltageChNoList.Add(eTemp.U_ChIndex);
                            currentChNoList.Add(eTemp.I_ChIndex);
                            
                            elementX = 2;
                            break;
                        case 3:
                        case 4:

                            Element eTempB = system.GetElement(eleIndex + 1);

                            voltageChNoList.Add(eTempB.U_ChIndex);
                            currentChNoList.Add(eTempB.I_ChIndex);

                            Element eTempC = system.GetElement(eleIndex + 2);

                            voltageChNoList.Add(eTempC.U_ChIndex);
                            currentChNoList.Add(eTempC.I_ChIndex);

                            elementX = 3;

                            break;
                    }
                    // Stops at the first matching sigma element, so at most one wiring can start
                    // at a given element.
                    break;
                }
            }

            return elementX;
        }

        /// <summary>
        /// 获取输入通道数据 (多线程)
        /// </summary>
        /// <param name="filterData"></param>
        /// <param name="voltageChNoList"></param>
        /// <param name="currentChNoList"></param>
        /// <param name="startNo"></param>
        /// <param name="endNo"></param>
        /// <param name="wiringVoltageList"></param>
        /// <param name="wiringCurrentList"></param>
        private void GetDataPointsListByTask(FilterDataModel filterData, List<int> voltageChNoList, List<int> currentChNoList, long inteStartNo, long inteEndNo, long analyzeStartNo, long analyzeEndNo, out List<List<double>> wiringVoltageList, out List<List<double>> wiringCurrentList, out List<List<double>> integVoltageList,
            out List<List<double>> integCurrentList)
        {
            // Starts two tasks per element of the group, one for the voltage channel and one for
            // the current channel, and waits for all of them before reading results in order. A
            // pair with an out-of-range channel gets one completed task, shared by both slots,
            // holding two empty lists. Every output list therefore keeps one entry per element.
            wiringVoltageList = new List<List<double>>();
            wiringCurrentList = new List<List<double>>();
            integVoltageList = new List<List<double>>();
            integCurrentList = new List<List<double>>();

            // tasks[2·j] is element j's voltage and tasks[2·j + 1] is its current; the collection
            // loop relies on that layout.
            Task<List<double>[]>[] tasks = new Task<List<double>[]>[2 * voltageChNoList.Count];
            for (int i = 0; i < voltageChNoList.Count; i++)
            {
                // j is a per-iteration copy, so each lambda captures its own index instead of the
                // shared loop variable.
                int j = i;
                if (voltageChNoList[j] >= 0 && voltageChNoList[j] < filterData.TagNum && currentChNoList[j] >= 0 && currentChNoList[j] < filterData.TagNum)
                {
                    tasks[2 * j] = Task<List<double>[]>.Factory.StartNew(() =>
                        {
                            return this.GetChannelDataByTask(filterData, voltageChNoList[j], inteStartNo, inteEndNo, analyzeStartNo, analyzeEndNo);

                        });

                    tasks[2 * j + 1] = Task<List<double>[]>.Factory.StartNew(() =>
                        {
                            return this.GetChannelDataByTask(filterData, currentChNoList[j], inteStartNo, inteEndNo, analyzeStartNo, analyzeEndNo);

                        });
                }
                else
                {
                    tasks[2 * j] = tasks[2 * j + 1] = Task.FromResult(new List<double>[] { new List<double>(), new List<double>() });
                }
            }

            // Results are read only after every task has finished. An exception in any task
            // surfaces here as an AggregateException and propagates to the caller, with the out
            // lists still empty.
            Task.WaitAll(tasks);

            for (int j = 0; j < voltageChNoList.Count; j++)
            {
                var resultU = tasks[2 * j].Result;
                wiringVoltageList.Add(resultU[0]);
                integVoltageList.Add(resultU[1]);

                tasks[2 * j].Dispose();

                var resultI = tasks[2 * j + 1].Result;
                wiringCurrentList.Add(resultI[0]);
                integCurrentList.Add(resultI[1]);

                tasks[2 * j + 1].Dispose();
            }
        }

        /// <summary>
        /// Scans from analyzeStartNo to endNo and stops at the first index outside the buffered
        /// window [OriginNo, OriginNo + DataNum). Slot 0 collects samples up to analyzeEndNo for
        /// power values, and slot 1 collects those from startNo on for integration. For analysis
        /// 100..180 and integration 120..200 it reads 100..200 and returns 81 samples in each list.
        /// </summary>
        private List<double>[] GetChannelDataByTask(FilterDataModel filterData, int channelIndex, long startNo, long endNo, long analyzeStartNo, long analyzeEndNo)
        {
            List<double>[] data = new List<double>[2];
            List<double> dataList = new List<double>();
            List<double> integDataList = new List<double>();

            // An out-of-range channel yields two empty lists.
            if (channelIndex >= 0 && channelIndex < filterData.TagNum)
            {
                for (long k = analyzeStartNo; k <= endNo && k >= filterData.OriginNo && k < filterData.OriginNo + filterData.DataNum; k++)
                {
                    // WIRING-stage sample at absolute sample number k.
                    double value = filterData.GetCalcData(FilterType.WIRING, channelIndex, k);

                    if (k <= analyzeEndNo)
                    {
                        dataList.Add(value); //计算输入通道链表
                    }

                    if (k >= startNo)
                    {
                        integDataList.Add(value);  //积分输入通道链表
                    }
                }
            }

            data[0] = dataList;
            data[1] = integDataList;

            return data;
        }

        /// <summary>
        /// 获取输入通道数据
        /// </summary>
        /// <param name="filterData"></param>
        /// <param name="voltageChNoList"></param>
        /// <param name="currentChNoList"></param>
        /// <param name="startNo"></param>
        /// <param name="endNo"></param>
        /// <param name="wiringVoltageList"></param>
        /// <param name="wiringCurrentList"></param>
        private void GetDataPointsList(FilterDataModel filterData, List<int> voltageChNoList, List<int> currentChNoList, long inteStartNo, long inteEndNo, long analyzeStartNo, long analyzeEndNo, out List<List<double>> wiringVoltageList, out List<List<double>> wiringCurrentList, out List<List<double>> integVoltageList, 
            out List<List<double>> integCurrentList)
        {
            // Sequential form of GetDataPointsListByTask with the same windows. Pairs with an
            // out-of-range channel are skipped rather than given empty lists, so the outputs can
            // be shorter than the channel lists.
            wiringVoltageList = new List<List<double>>();
            wiringCurrentList = new List<List<double>>();

            integVoltageList = new List<List<double>>();
            integCurrentList = new List<List<double>>();

            for (int i = 0; i < voltageChNoList.Count; i++)
            {
                if (voltageChNoList[i] >= 0 && voltageChNoList[i] < filterData.TagNum && currentChNoList[i] >= 0 && currentChNoList[i] < filterData.TagNum)
                {
                    List<double> wiringVoltageData = new List<double>();
                    List<double> wiringCurrentData = new List<double>();

                    List<double> integVoltageData = new List<double>();
                    List<double> integCurrentData = new List<double>();

                    this.GetChannelData(filterData, voltageChNoList[i], inteStartNo, inteEndNo, analyzeStartNo, analyzeEndNo, out wiringVoltageData, out integVoltageData);
                    this.GetChannelData(filterData, currentChNoList[i], inteStartNo, inteEndNo, analyzeStartNo, analyzeEndNo, out wiringCurrentData, out integCurrentData);

                    wiringVoltageList.Add(wiringVoltageData);
                    wiringCurrentList.Add(wiringCurrentData);

                    integVoltageList.Add(integVoltageData);
                    integCurrentList.Add(integCurrentData);
                }
            }
        }

        /// <summary>
        /// 获得周期波形数据
        /// </summary>
        /// <param name="filterData"></param>
        /// <param name="data"></param>
        /// <param name="eleIndex"></param>
        /// <param name="startNo"></param>
        /// <returns></returns>
        private PeriodWaveDataModel GetPeriodWaveData(FilterDataModel filterData, AnalyzeData data, int eleIndex, long startNo)
        {
            // Element numbers in the model are 1-based. When the voltage has fewer than three zero
            // points, the model is returned with no samples.
            PeriodWaveDataModel periodWaveData = new PeriodWaveDataModel();
            periodWaveData.ElementNo = eleIndex + 1;

            ChannelDataSourse uData = data.ElementSourseArr[eleIndex].UDataSourse;

            if (uData != null && uData.ZeroPointsCnt >= 3)
            {
                // If the first crossing has status 2, it is skipped, so the period starts on a
                // crossing of the other kind. The period runs from that crossing up to the sample
                // before the second crossing after it, and MidZeroPointNo is the middle crossing's
                // offset within it. With crossings at 10, 60 and 110 and offset 0, the period
                // covers offsets 10..109 and the middle is at 50.
                int zeroStatus = uData.FirstZeroPointStatus;
                int offset = 0;
                if(uData.FirstZeroPointStatus == 2)
                {
                    offset = 1;
                }

                periodWaveData.MidZeroPointNo = uData.ZeroPoints[offset + 1] - uData.ZeroPoints[offset];

                long periodStart = startNo + uData.ZeroPoints[offset];
                long periodEnd = startNo + uData.ZeroPoints[offset + 2] - 1;

                // Uses channel indices 2·i and 2·i + 1 directly as the element's voltage and
                // current, so it depends on that ordering of WIRING channels.
                periodWaveData.UList = this.GetChannelData(filterData, 2 * eleIndex, periodStart, periodEnd);
                periodWaveData.IList = this.GetChannelData(filterData, 2 * eleIndex + 1, periodStart, periodEnd);

            }

            return periodWaveData;
        }

        /// <summary>
        /// 获取通道数据
        /// </summary>
        /// <param name="filterData"></param>
        /// <param name="channelIndex"></param>
        /// <param name="dataList"></param>
        /// <param name="integDataList"></param>
        private List<double> GetChannelData(FilterDataModel filterData, int channelIndex, long startNo, long endNo)
        {
            // Reads the inclusive range startNo..endNo and stops at the first sample outside the
            // buffered window. An out-of-range channel gives an empty list.
            List<double> dataList = new List<double>();

            if (channelIndex >= 0 && channelIndex < filterData.TagNum)
            {
                for (long k = startNo; k <= endNo && k >= filterData.OriginNo && k < filterData.OriginNo + filterData.DataNum; k++)
                {
                    double value = filterData.GetCalcData(FilterType.WIRING, channelIndex, k);
                    dataList.Add(value);
                }
            }

            return dataList;
        }

        /// <summary>
        /// 获取通道数据
        /// </summary>
        /// <param name="filterData"></param>
        /// <param name="channelIndex"></param>
        /// <param name="dataList"></param>
        /// <param name="integDataList"></param>
        private void GetChannelData(FilterDataModel filterData, int channelIndex, long startNo, long endNo, long analyzeStartNo, long analyzeEndNo, out List<double> dataList, out List<double> integDataList)
        {
            // Applies the same windows as GetChannelDataByTask, returning them through out
            // parameters for the sequential path.
            dataList = new List<double>();
            integDataList = new List<double>();

            if (channelIndex >= 0 && channelIndex < filterData.TagNum)
            {
                for (long k = analyzeStartNo; k <= endNo && k >= filterData.OriginNo && k < filterData.OriginNo + filterData.DataNum; k++)
                {
                    double value = filterData.GetCalcData(FilterType.WIRING, channelIndex, k);

                    if (k <= analyzeEndNo)
                    {
                        dataList.Add(value); //计算输入通道链表
                    }

                    if (k >= startNo)
                    {
                        integDataList.Add(value);  //积分输入通道链表
                    }
                }
            }
        }

        /// <summary>
        /// 获取谐波输入通道数据
        /// </summary>
        /// <param name="filterData"></param>
        /// <param name="voltageChNoList"></param>
        /// <param name="currentChNoList"></param>
        /// <param name="startNo"></param>
        /// <param name="endNo"></param>
        /// <param name="wiringVoltageList"></param>
        /// <param name="wiringCurrentList"></param>
        private void GetHarmDataPoitList(FilterDataModel filterData, List<int> voltageChNoList, List<int> currentChNoList, long startNo, long endNo, out List<List<double>> wiringVoltageList, out List<List<double>> wiringCurrentList)
        {
            // Reads endNo − startNo + 1 HARMONIC-stage samples per channel. Pairs with an
            // out-of-range channel get empty lists, so positions still match the channel lists.
            wiringVoltageList = new List<List<double>>();
            wiringCurrentList = new List<List<double>>();

            for (int i = 0; i < voltageChNoList.Count; i++)
            {
                if (voltageChNoList[i] >= 0 && voltageChNoList[i] < filterData.TagNum && currentChNoList[i] >= 0 && currentChNoList[i] < filterData.TagNum)
                {
                    List<double> wiringVoltageData = filterData.GetCalcDataList(FilterType.HARMONIC, voltageChNoList[i], startNo, (int)(endNo - startNo + 1));
                    List<double> wiringCurrentData = filterData.GetCalcDataList(FilterType.HARMONIC, currentChNoList[i], startNo, (int)(endNo - startNo + 1));
                    wiringVoltageList.Add(wiringVoltageData);
                    wiringCurrentList.Add(wiringCurrentData);
                }
                else
                {
                    wiringVoltageList.Add(new List<double>());
                    wiringCurrentList.Add(new List<double>());
                }
            }
        }

        /// <summary>
        /// 接线方式功率值计算
        /// </summary>
        /// <param name="deltaItem"></param>
        /// <param name="wiringVoltageList"></param>
        /// <param name="wiringCurrentList"></param>
        private void CalcDeltaItem(List<List<double>> wiringVoltageList, List<List<double>> wiringCurrentList, ref DeltaItem deltaItem)
        {
            // All derived lists use the shortest input length, so unequal windows are truncated
            // instead of being indexed past their end.
            int deltaType = deltaItem.DeltaType; //接线方式
            int count = wiringVoltageList[0].Count;

            foreach (List<double> v in wiringVoltageList)
            {
                if (count > v.Count)
                {
                    count = v.Count;
                }
            }

            foreach (List<double> i in wiringCurrentList)
            {
                if (count > i.Count)
                {
                    count = i.Count;
                }
            }

            // Type 2 derives a third line from two elements: voltage U0 − U1 and current −(I0 +
            // I1), the current that makes the three add to zero.
            if (deltaType == 2) //δ
            {
                for (int i = 0; i < count; i++)
                {
                    deltaItem.DeltaCUList.Add(wiringVoltageList[0][i] - wiringVoltageList[1][i]);
                    deltaItem.DeltaCIList.Add(-wiringCurrentList[0][i] - wiringCurrentList[1][i]);
                }
            }
            else if (deltaType == 3) //Y
            {
                // Type 3 builds three phase voltages from two measured ones by subtracting one
                // third of their sum. U0 = 3 and U1 = 0 give 2, −1 and −1, which add to zero.
                for (int i = 0; i < count; i++)
                {
                    deltaItem.DeltaAUList.Add(wiringVoltageList[0][i] - ((wiringVoltageList[0][i] + wiringVoltageList[1][i]) / 3.0));
                    deltaItem.DeltaBUList.Add(wiringVoltageList[1][i] - ((wiringVoltageList[0][i] + wiringVoltageList[1][i]) / 3.0));
                    deltaItem.DeltaCUList.Add(-(wiringVoltageList[0][i] + wiringVoltageList[1][i]) / 3.0);
                }
            }
            else if (deltaType == 4)
            {
                // Type 4 takes the pairwise differences U0 − U1, U1 − U2 and U2 − U0. Types 0 and
                // 1 leave all derived lists empty.
                for (int i = 0; i < count; i++)
                {
                    deltaItem.DeltaAUList.Add(wiringVoltageList[0][i] - wiringVoltageList[1][i]);
                    deltaItem.DeltaBUList.Add(wiringVoltageList[1][i] - wiringVoltageList[2][i]);
                    deltaItem.DeltaCUList.Add(wiringVoltageList[2][i] - wiringVoltageList[0][i]);
                }
            }
        }

        /// <summary>
        /// 功率值计算
        /// </summary>
        /// <param name="eleIndex"></param>
        /// <param name="deltaItem"></param>
        /// <param name="wiringVoltageList"></param>
        /// <param name="wiringCurrentList"></param>
        /// <param name="itemList"></param>
        private void CalcPower(int eleIndex, DeltaItem deltaItem, List<List<double>> wiringVoltageList,
            List<List<double>> wiringCurrentList, out List<PowerItem> itemList)
        {
            // Always leaves a list in itemList. Exceptions from the native calls or from list
            // indexing are logged, not thrown, so the list may be empty or short.
            itemList = new List<PowerItem>();

            try
            {
                // For type 3, power uses the derived phase voltages with the measured currents.
                // Rms, mean, dc and peak values still come from the measured voltages, through
                // CalcUIList.
                if (deltaItem.DeltaType == 3)
                {
                    List<List<double>> wiringDeltaVoltageList = new List<List<double>>();
                    wiringDeltaVoltageList.Add(deltaItem.DeltaAUList);
                    wiringDeltaVoltageList.Add(deltaItem.DeltaBUList);
                    wiringDeltaVoltageList.Add(deltaItem.DeltaCUList);

                    this.CalcPowerListOnly(eleIndex, wiringDeltaVoltageList, wiringCurrentList, out itemList);   
                    this.CalcUIList(eleIndex, wiringVoltageList, wiringCurrentList, ref itemList);
                }
                else
                {
                    this.CalcPowerList(eleIndex, wiringVoltageList, wiringCurrentList, out itemList); //求出功率           
                }       
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("calc Power：{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 功率值链表计算
        /// </summary>
        /// <param name="voltageList"></param>
        /// <param name="currentList"></param>
        /// <param name="calcPara"></param>
        /// <param name="powerParas"></param>
        /// <param name="itemList"></param>
        private void CalcPowerList(int eleIndex, List<List<double>> voltageList, List<List<double>> currentList, out List<PowerItem> itemList)
        {
            // Makes one native call per channel pair, returning P, S, rms, mean, dc and signed
            // peaks. The SFunction of the group's first element is passed as pssMethod for every
            // pair.
            itemList = new List<PowerItem>();

            for (int i = 0; i < voltageList.Count; i++)
            {
                double app = 0.0;
                double act = 0.0;
                double urms = 0.0;
                double umn = 0.0;
                double udc = 0.0;
                double upkplus = 0.0;
                double upkminus = 0.0;
                double irms = 0.0;
                double imn = 0.0;
                double idc = 0.0;
                double ipkplus = 0.0;
                double ipkminus = 0.0;

                PowerItem item = new PowerItem();

                double[] vTmp = voltageList[i].ToArray();
                double[] cTmp = currentList[i].ToArray();

                int pssMethod = elements[eleIndex].SFunction;

                // The voltage list's length is passed as the sample count for both arrays, so the
                // current array must be at least that long.
                PQAnalyzerProxy.cal_power(vTmp, cTmp, (uint)voltageList[i].Count, 0, null, pssMethod, ref act, ref app, ref urms, ref irms, ref umn, ref imn, ref udc, ref idc, ref upkplus, ref upkminus, ref ipkplus, ref ipkminus);

                item.ActivePow = act;
                item.ApparentPow = app;

                item.Urms = urms;
                item.Irms = irms;

                item.Umn = umn;
                item.Imn = imn;

                item.Udc = udc;
                item.Idc = idc;

                item.UpkPlus = upkplus;
                item.UpkMinus = upkminus;

                item.IpkPlus = ipkplus;
                item.IpkMinus = ipkminus;

                // The AC part is sqrt(rms² − dc²); Urms 5 and Udc 3 give 4. If dc exceeds rms
                // through rounding, the result is NaN.
                item.Uac = System.Math.Sqrt(urms * urms - udc * udc);
                item.Iac = System.Math.Sqrt(irms * irms - idc * idc);

                // The peak is the larger magnitude of the positive and negative peaks; +310 and
                // −325 give 325.
                item.Upk = System.Math.Abs(upkplus);

                if (System.Math.Abs(upkminus) > item.Upk)
                {
                    item.Upk = System.Math.Abs(upkminus);
                }

                item.Ipk = System.Math.Abs(ipkplus);

                if (System.Math.Abs(ipkminus) > item.Ipk)
                {
                    item.Ipk = System.Math.Abs(ipkminus);
                }

                itemList.Add(item);
            }
        }

        /// <summary>
        /// Returns only P and S per pair, for the derived type 3 voltages. The remaining PowerItem
        /// fields are filled afterwards by CalcUIList.
        /// </summary>
        private void CalcPowerListOnly(int eleIndex, List<List<double>> voltageList, List<List<double>> currentList, out List<PowerItem> itemList)
        {
            itemList = new List<PowerItem>();

            for (int i = 0; i < voltageList.Count; i++)
            {
                double app = 0.0;
                double act = 0.0;

                PowerItem item = new PowerItem();

                double[] vTmp = voltageList[i].ToArray();
                double[] cTmp = currentList[i].ToArray();

                int pssMethod = elements[eleIndex].SFunction;

                PQAnalyzerProxy.cal_power_only(vTmp, cTmp, (uint)voltageList[i].Count, 0, null, pssMethod, ref act, ref app);

                item.ActivePow = act;
                item.ApparentPow = app;

                itemList.Add(item);
            }
        }


        /// <summary>
        /// UI最小二乘计算
        /// </summary>
        /// <param name="voltageList"></param>
        /// <param name="currentList"></param>
        /// <param name="itemList"></param>
        private void CalcUIList(int eleIndex, List<List<double>> voltageList, List<List<double>> currentList, ref List<PowerItem> itemList)
        {
            // Fills voltage and current statistics into the existing items in place, so itemList
            // must already hold one entry per channel pair.
            for (int i = 0; i < itemList.Count; i++)
            {
                double urms = 0;
                double irms = 0;

                double umn = 0.0;
                double imn = 0.0;

                double udc = 0.0;
                double idc = 0.0;

                double upkplus = 0.0;
                double upkminus = 0.0;
                double ipkplus = 0.0;
                double ipkminus = 0.0;

                double[] vTmp = voltageList[i].ToArray();
                double[] cTmp = currentList[i].ToArray();

                // A negative native return logs every hundredth voltage sample. Whatever the
                // outputs hold is still stored.
                if (PQAnalyzerProxy.cal_power_ui(vTmp, cTmp, (uint)voltageList[i].Count, 0, null, ref urms, ref irms, ref umn, ref imn, ref udc, ref idc, ref upkplus, ref upkminus, ref ipkplus, ref ipkminus) < 0)
                {
                    string inputData = "";
                    for (int k = 0; k < vTmp.Length; k = k + 100)
                    {
                        inputData += vTmp[k].ToString() + ",";
                    }

                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, inputData);
                }

                itemList[i].Urms = urms;
                itemList[i].Irms = irms;

                itemList[i].Umn = umn;
                itemList[i].Imn = imn;

                itemList[i].Udc = udc;
                itemList[i].Idc = idc;

                itemList[i].UpkPlus = upkplus;
                itemList[i].UpkMinus = upkminus;

                itemList[i].IpkPlus = ipkplus;
                itemList[i].IpkMinus = ipkminus;

                itemList[i].Uac = System.Math.Sqrt(urms * urms - udc * udc);
                itemList[i].Iac = System.Math.Sqrt(irms * irms - idc * idc);

                itemList[i].Upk = System.Math.Abs(upkplus);
                if (System.Math.Abs(upkminus) > itemList[i].Upk)
                {
                    itemList[i].Upk = System.Math.Abs(upkminus);
                }

                itemList[i].Ipk = System.Math.Abs(ipkplus);
                if (System.Math.Abs(ipkminus) > itemList[i].Ipk)
                {
                    itemList[i].Ipk = System.Math.Abs(ipkminus);
                }
            }
        }
        #endregion

        #region 积分计算

        /// <summary>
        /// 积分状态设定初始化
        /// </summary>
        private void IntegrateInit()
        {
            // Runs once per AnalyzeData cycle. START becomes CONTINUE and resumes from element 0's
            // stored time plus one interval, and CONTINUE adds one interval. STOP and DONE clear
            // all accumulators and settle on STOP, while REPEAT clears them and restarts at one
            // interval in CONTINUE. Other statuses, such as RESET or OVERLOAD, change nothing
            // here.
            if (inteStatus == IntegrateStatus.START)
            {
                inteStatus = IntegrateStatus.CONTINUE;

                // Resuming from the stored time lets a paused run continue its clock. Because STOP
                // and DONE replace the accumulators, a START after them begins a fresh run.
                iTime = lastData[0].ITime + realInterval;
            }
            else if (inteStatus == IntegrateStatus.CONTINUE)
            {
                iTime += realInterval;
            }
            else if (inteStatus == IntegrateStatus.STOP || inteStatus == IntegrateStatus.DONE)
            {
                lastData = new PowerItem[elements.Count];
                for (int i = 0; i < elements.Count; i++)
                {
                    lastData[i] = new PowerItem();
                }

                lastSigmaData = new PowerItem[system.SigmaElementData.Count];
                for (int i = 0; i < system.SigmaElementData.Count; i++)
                {
                    lastSigmaData[i] = new PowerItem();
                }

                // DONE is folded back into STOP once the accumulators are replaced, so the next
                // START begins a new run.
                inteStatus = IntegrateStatus.STOP;
            }
            else if(inteStatus == IntegrateStatus.REPEAT)
            {
                lastData = new PowerItem[elements.Count];
                for (int i = 0; i < elements.Count; i++)
                {
                    lastData[i] = new PowerItem();
                }

                lastSigmaData = new PowerItem[system.SigmaElementData.Count];
                for (int i = 0; i < system.SigmaElementData.Count; i++)
                {
                    lastSigmaData[i] = new PowerItem();
                }

                iTime = realInterval;
                inteStatus = IntegrateStatus.CONTINUE;
            }
        }

        /// <summary>
        /// 积分状态终止判断
        /// </summary>
        /// <param name="analyzeData"></param>
        /// <param name="doneTime"></param>
        private void IntegrateEnd(AnalyzeData analyzeData, DateTime doneTime)
        {
            // Only a running integration that has not overflowed can change status here.
            // IntegrateOverFlow is evaluated only in CONTINUE, because of the short-circuit &&.
            if (inteStatus == IntegrateStatus.CONTINUE && !IntegrateOverFlow(analyzeData))
            {
                if (monitorSet.IsAutoIntegrate)
                {
                    // Auto mode with repeat. Once iTime, rounded to two decimals, reaches the
                    // duration, the run restarts as REPEAT while doneTime is before InteEndTime
                    // and ends as DONE otherwise. The event fires only on that change. The
                    // rounding lets a 10 s duration in 0.2 s steps trigger at a sum like
                    // 9.9999999.
                    if (monitorSet.IsRepeat)
                    {
                        if (System.Math.Round(iTime, 2) >= interAutoTime)
                        {
                            if (doneTime < monitorSet.InteEndTime)
                            {
                                inteStatus = IntegrateStatus.REPEAT;
                                iTime = realInterval;
                            }
                            else
                            {
                                inteStatus = IntegrateStatus.DONE;
                                iTime = 0;
                            }
                            if (IntegralStatusEvent != null)
                            {
                                IntegralStatusEvent(inteStatus);
                            }
                        }
                    }
                    else
                    {
                        // Auto mode without repeat: the status becomes DONE once doneTime reaches
                        // InteEndTime, and the event fires every cycle with the current status.
                        if (doneTime >= monitorSet.InteEndTime)
                        {
                            inteStatus = IntegrateStatus.DONE;
                            iTime = 0;
                        }
                       
                        if (IntegralStatusEvent != null)
                        {
                            IntegralStatusEvent(inteStatus);
                        }
                    }
                }
                else
                {
                    // Manual mode: only the repeat duration is checked, and the event fires every
                    // cycle.
                    if (monitorSet.IsRepeat)
                    {
                        if (System.Math.Round(iTime, 2) >= interAutoTime)
                        {
                            inteStatus = IntegrateStatus.REPEAT;
                            iTime = realInterval;
                        }                            
                    }
                            
                    if (IntegralStatusEvent != null)
                    {
                        IntegralStatusEvent(inteStatus);
                    }
                }
            }
        }

        /// <summary>
        /// 积分结果溢出判断
        /// </summary>
        /// <param name="analyzeData"></param>
        /// <returns></returns>
        private bool IntegrateOverFlow(AnalyzeData analyzeData)
        {
            // Checks the sigma totals first, then the elements. Overflow is any integration time
            // over CommonParams.MaxIntegralSecond, or any energy or charge outside plus or minus
            // the limit from CommonFunc.GetMaxValue. NaN comparisons are always false, so NaN
            // values never trigger it.
            bool isOverflow = false;
            double maxValue = MelviRix.Power.Base.CommonFunc.GetMaxValue(8);

            for (int i = 0; i < analyzeData.SigmaPowers.Length; i++)
            {
                PowerItem p = analyzeData.SigmaPowers[i].p;
                if (p.ITime > CommonParams.MaxIntegralSecond || p.WP > maxValue || p.WPPlus > maxValue || p.WPsold > maxValue ||
                    p.WPsoldPlus > maxValue || p.WQ > maxValue || p.WS > maxValue || p.q > maxValue || p.WP < -maxValue || p.WPMinus < -maxValue || p.WPsold < -maxValue ||
                    p.WPsoldMinus < -maxValue || p.WQ < -maxValue || p.WS < -maxValue || p.q < -maxValue)
                {
                    isOverflow = true;
                    break;
                }
            }

            if (isOverflow == false)
            {
                for (int i = 0; i < analyzeData.Powers.Length; i++)
                {
                    PowerItem p = analyzeData.Powers[i].p;
                    if (p.ITime > CommonParams.MaxIntegralSecond || p.WP > maxValue || p.WPPlus > maxValue || p.WPsold > maxValue ||
                        p.WPsoldPlus > maxValue || p.WQ > maxValue || p.WS > maxValue || p.q > maxValue || p.WP < -maxValue || p.WPMinus < -maxValue ||
                        p.WPsold < -maxValue || p.WPsoldMinus < -maxValue || p.WQ < -maxValue || p.WS < -maxValue || p.q < -maxValue)
                    {
                        isOverflow = true;
                        break;
                    }
                }
            }

            // Raises OVERLOAD but leaves inteStatus unchanged. Storing OVERLOAD goes through
            // SetIntegrateStatus, after which CalcIntegrate and CalcSigmaData hold the stored
            // totals.
            if (IntegralStatusEvent != null)
            {
                if (isOverflow)
                {
                    IntegralStatusEvent(IntegrateStatus.OVERLOAD);
                }
            }

            return isOverflow;
        }

        /// <summary>
        /// 各测量对象积分计算及状态保存
        /// </summary>
        /// <param name="eleIndex"></param>
        /// <param name="itemList"></param>
        /// <param name="data"></param>
        /// <param name="inteItemList"></param>
        private void CalcIntegrate(int eleIndex, List<PowerItem> itemList, ElementDataSourse[] sourse, List<List<double>> wiringVoltageList, List<List<double>> wiringCurrentList, ref AnalyzeData data, out List<PowerItem> inteItemList)
        {
            // In CONTINUE, each element's totals are its stored totals plus this cycle's
            // increments, written both to the result and back to lastData for the next cycle. In
            // OVERLOAD, the stored totals are shown unchanged. In any other status the integration
            // fields keep whatever the result already held.
            inteItemList = new List<PowerItem>();
            int start_element_no = eleIndex;  //起始Ele索引
            if (inteStatus == IntegrateStatus.CONTINUE)
            {
                CalcIntegrateList(this.realInterval, wiringVoltageList, wiringCurrentList, sourse, eleIndex, itemList, out inteItemList);

                for (int i = 0; i < inteItemList.Count; i++)
                {
                    // Every element of the group gets the same shared iTime.
                    data.Powers[start_element_no + i].p.ITime = this.iTime;

                    data.Powers[start_element_no + i].p.WP = this.lastData[start_element_no + i].WP + inteItemList[i].WP;
                    data.Powers[start_element_no + i].p.WPPlus = this.lastData[start_element_no + i].WPPlus + inteItemList[i].WPPlus;
                    data.Powers[start_element_no + i].p.WPMinus = this.lastData[start_element_no + i].WPMinus + inteItemList[i].WPMinus;
                    data.Powers[start_element_no + i].p.WPsold = this.lastData[start_element_no + i].WPsold + inteItemList[i].WPsold;
                    data.Powers[start_element_no + i].p.WPsoldPlus = this.lastData[start_element_no + i].WPsoldPlus + inteItemList[i].WPsoldPlus;
                    data.Powers[start_element_no + i].p.WPsoldMinus = this.lastData[start_element_no + i].WPsoldMinus + inteItemList[i].WPsoldMinus;
                    data.Powers[start_element_no + i].p.q = this.lastData[start_element_no + i].q + inteItemList[i].q;
                    data.Powers[start_element_no + i].p.WS = this.lastData[start_element_no + i].WS + inteItemList[i].WS;
                    data.Powers[start_element_no + i].p.WQ = this.lastData[start_element_no + i].WQ + inteItemList[i].WQ;

                    this.lastData[start_element_no + i].ITime = data.Powers[start_element_no + i].p.ITime;

                    this.lastData[start_element_no + i].WP = data.Powers[start_element_no + i].p.WP;
                    this.lastData[start_element_no + i].WPPlus = data.Powers[start_element_no + i].p.WPPlus;
                    this.lastData[start_element_no + i].WPMinus = data.Powers[start_element_no + i].p.WPMinus;
                    this.lastData[start_element_no + i].WPsold = data.Powers[start_element_no + i].p.WPsold;
                    this.lastData[start_element_no + i].WPsoldPlus = data.Powers[start_element_no + i].p.WPsoldPlus;
                    this.lastData[start_element_no + i].WPsoldMinus = data.Powers[start_element_no + i].p.WPsoldMinus;
                    this.lastData[start_element_no + i].q = data.Powers[start_element_no + i].p.q;
                    this.lastData[start_element_no + i].WS = data.Powers[start_element_no + i].p.WS;
                    this.lastData[start_element_no + i].WQ = data.Powers[start_element_no + i].p.WQ;
                }
            }
            else if (inteStatus == IntegrateStatus.OVERLOAD)
            {
                for (int i = 0; i < itemList.Count; i++)
                {
                    data.Powers[start_element_no + i].p.ITime = this.lastData[start_element_no + i].ITime;

                    data.Powers[start_element_no + i].p.WP = this.lastData[start_element_no + i].WP;
                    data.Powers[start_element_no + i].p.WPPlus = this.lastData[start_element_no + i].WPPlus;
                    data.Powers[start_element_no + i].p.WPMinus = this.lastData[start_element_no + i].WPMinus;
                    data.Powers[start_element_no + i].p.WPsold = this.lastData[start_element_no + i].WPsold;
                    data.Powers[start_element_no + i].p.WPsoldPlus = this.lastData[start_element_no + i].WPsoldPlus;
                    data.Powers[start_element_no + i].p.WPsoldMinus = this.lastData[start_element_no + i].WPsoldMinus;
                    data.Powers[start_element_no + i].p.q = this.lastData[start_element_no + i].q;
                    data.Powers[start_element_no + i].p.WS = this.lastData[start_element_no + i].WS;
                    data.Powers[start_element_no + i].p.WQ = this.lastData[start_element_no + i].WQ;
                }
            }
        }

        /// <summary>
        /// 功率值链表积分计算
        /// </summary>
        /// <param name="voltageList"></param>
        /// <param name="currentList"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private void CalcIntegrateList(double iTime, List<List<double>> voltageList, List<List<double>> currentList, ElementDataSourse[] sourse, int elementIndex, List<PowerItem> itemList, out List<PowerItem> inteItemList)
        {
            // Computes one cycle's increments per element over iTime seconds (realInterval at the
            // call site), with /3600 turning seconds into hours. Nothing is produced when the
            // voltage, current and item lists differ in count.
            inteItemList = new List<PowerItem>();
            if (voltageList.Count == currentList.Count && voltageList.Count == itemList.Count)
            {
                for (int i = 0; i < currentList.Count; i++)
                {
                    PowerItem item = new PowerItem();

                    // Charge uses the mean current; 2 A over 0.2 s adds 2 × 0.2 / 3600 ≈ 0.000111.
                    double currentMn = 0;
                    for (int k = 0; k < currentList[i].Count; k++)
                    {
                        currentMn += currentList[i][k];
                    }

                    // An empty current list divides 0 by 0 and gives NaN charge.
                    currentMn = currentMn / currentList[i].Count;
                    item.q += currentMn * iTime / 3600;
                    item.WS += itemList[i].ApparentPow * iTime / 3600;
                    item.WQ += System.Math.Abs(itemList[i].ReactivePow) * iTime / 3600;

                    double tArr = 0.0;
                    double tValue = 0.0;

                    // Sums positive and negative instantaneous products separately and averages
                    // each over the sample count. Products {10, −4, 6, −2} give 4 and −1.5, each
                    // then multiplied by iTime / 3600. Each current list must be at least as long
                    // as its voltage list.
                    for (int j = 0; j < voltageList[i].Count; j++)
                    {
                        tArr = voltageList[i][j] * currentList[i][j];

                        if (tArr > 0)
                        {
                            item.WPPlus += tArr;
                        }
                        else
                        {
                            item.WPMinus += tArr;
                        }

                        tValue += voltageList[i][j] * currentList[i][j];
                    }

                    item.WPPlus = item.WPPlus * iTime / 3600 / voltageList[i].Count;
                    item.WPMinus = item.WPMinus * iTime / 3600 / voltageList[i].Count;
                    item.WP = item.WPPlus + item.WPMinus;

                    // The net product picks the WPsold bucket. The example above nets 2.5, so it
                    // all goes to WPsoldPlus and WPsoldMinus stays 0.
                    if (tValue > 0)
                    {
                        item.WPsoldPlus = tValue * iTime / 3600 / voltageList[i].Count;
                    }
                    else
                    {
                        item.WPsoldMinus = tValue * iTime / 3600 / voltageList[i].Count;
                    }

                    item.WPsold = item.WPsoldPlus + item.WPsoldMinus;

                    inteItemList.Add(item);
                }
            }
        }
        #endregion

        #region 总计值计算

        /// <summary>
        /// Delta计算
        /// </summary>
        /// <param name="deltaItem"></param>
        private void CalcDeltaList(ref DeltaItem deltaItem)
        {
            // isS is true only for type 2, the one case that passes a derived current. The other
            // types pass voltages only, and just urms and umn are read back.
            bool isS = deltaItem.DeltaType == 2 ? true : false;

            double urms = 0;
            double irms = 0;

            double umn = 0;
            double imn = 0;

            if (deltaItem.DeltaType == 2)
            {
                double[] deltaU = deltaItem.DeltaCUList.ToArray();
                double[] deltaI = deltaItem.DeltaCIList.ToArray();

                PQAnalyzerProxy.cal_delta_ui(isS, deltaU, deltaI, (uint)deltaItem.DeltaCUList.Count, 0, null, ref urms, ref irms, ref umn, ref imn);

                // Type 2 results are stored as the derived line's voltage and current.
                deltaItem.DeltaUabrms = urms;
                deltaItem.DeltaUabmn = umn;

                deltaItem.DeltaIcrms = irms;
                deltaItem.DeltaIcmn = imn;

            }
            else if (deltaItem.DeltaType == 3)
            {
                double[] deltaU = deltaItem.DeltaAUList.ToArray();
                PQAnalyzerProxy.cal_delta_ui(isS, deltaU, null, (uint)deltaItem.DeltaAUList.Count, 0, null, ref urms, ref irms, ref umn, ref imn);

                deltaItem.DeltaUarms = urms;
                deltaItem.DeltaUamn = umn;

                urms = 0;
                umn = 0;
                deltaU = deltaItem.DeltaBUList.ToArray();
                PQAnalyzerProxy.cal_delta_ui(isS, deltaU, null, (uint)deltaItem.DeltaBUList.Count, 0, null, ref urms, ref irms, ref umn, ref imn);

                deltaItem.DeltaUbrms = urms;
                deltaItem.DeltaUbmn = umn;

                urms = 0;
                umn = 0;

                deltaU = deltaItem.DeltaCUList.ToArray();
                PQAnalyzerProxy.cal_delta_ui(isS, deltaU, null, (uint)deltaItem.DeltaCUList.Count, 0, null, ref urms, ref irms, ref umn, ref imn);

                deltaItem.DeltaUcrms = urms;
                deltaItem.DeltaUcmn = umn;

            }
            else if (deltaItem.DeltaType == 4)
            {
                double[] deltaU = deltaItem.DeltaAUList.ToArray();
                PQAnalyzerProxy.cal_delta_ui(isS, deltaU, null, (uint)deltaItem.DeltaAUList.Count, 0, null, ref urms, ref irms, ref umn, ref imn);

                deltaItem.DeltaUabrms = urms;
                deltaItem.DeltaUabmn = umn;

                urms = 0;
                umn = 0;

                deltaU = deltaItem.DeltaBUList.ToArray();
                PQAnalyzerProxy.cal_delta_ui(isS, deltaU, null, (uint)deltaItem.DeltaBUList.Count, 0, null, ref urms, ref irms, ref umn, ref imn);

                deltaItem.DeltaUbcrms = urms;
                deltaItem.DeltaUbcmn = umn;

                urms = 0;
                umn = 0;

                deltaU = deltaItem.DeltaCUList.ToArray();
                PQAnalyzerProxy.cal_delta_ui(isS, deltaU, null, (uint)deltaItem.DeltaCUList.Count, 0, null, ref urms, ref irms, ref umn, ref imn);

                deltaItem.DeltaUcarms = urms;
                deltaItem.DeltaUcamn = umn;
            }
        }

        /// <summary>
        /// 及计算各测量对象综合值积分，存储在sigmaData
        /// </summary>
        /// <param name="start_element_no"></param>
        /// <param name="iTime"></param>
        ///  <param name="itemList"></param>
        /// <param name="integrateStatus"></param>
        /// <param name="sigmaData"></param>
        /// <param name="inteItemList"></param>
        /// <param name="lastSigmaPowers"></param>
        private void CalcSigmaData(List<PowerItem> itemList, DeltaItem deltaItem, List<PowerItem> inteItemList, List<List<double>> wiringVoltageList, List<List<double>> wiringCurrentList, ElementDataSourse[] sourse, int elementIndex, ref SigmaPowerData data, ref PowerItem lastData)
        {
            //power其余的值都为电压、电流、功率的值
            PowerItem power = new PowerItem();

            // Averages the group's voltages and currents (each term divided by the count), sums
            // active power, and sums apparent power for types 1, 3 and 4. Everything accumulates
            // with +=, so data.p must start empty; AnalyzeData creates a new SigmaPowerData for
            // each group.
            double q = 0.0;

            for (int i = 0; i < itemList.Count; i++)
            {
                data.p.Urms += itemList[i].Urms / itemList.Count;
                data.p.Umn += itemList[i].Umn / itemList.Count;
                data.p.Udc += itemList[i].Udc / itemList.Count;
                data.p.Uac += itemList[i].Uac / itemList.Count;
                data.p.Irms += itemList[i].Irms / itemList.Count;
                data.p.Imn += itemList[i].Imn / itemList.Count;
                data.p.Idc += itemList[i].Idc / itemList.Count;
                data.p.Iac += itemList[i].Iac / itemList.Count;

                data.p.ActivePow += itemList[i].ActivePow;

                if (deltaItem.DeltaType == 1 || deltaItem.DeltaType == 4 || deltaItem.DeltaType == 3)
                {
                    data.p.ApparentPow += itemList[i].ApparentPow;
                }
                else if (deltaItem.DeltaType == 2)
                {
                    // Type 2 scales each element's S by √3/2, so two elements of 100 each give
                    // about 173.2.
                    data.p.ApparentPow += itemList[i].ApparentPow * System.Math.Sqrt(3) / 2.0;
                }

                // Only the sign of the summed per-element reactive power is used, to sign the
                // total.
                q += itemList[i].ReactivePow;

                // Increments are only summed while running, because inteItemList may be empty in
                // other statuses.
                if (inteStatus == IntegrateStatus.CONTINUE)
                {
                    power.WP += inteItemList[i].WP;
                    power.q += inteItemList[i].q;
                    power.WPPlus += inteItemList[i].WPPlus;
                    power.WPMinus += inteItemList[i].WPMinus;
                }
            }

            // Total reactive power is sqrt(S² − P²) with the sign of the summed per-element Q.
            // When S is below P it becomes NaN, unlike the per-element clamp to 0.
            if (data.p.ApparentPow < data.p.ActivePow)
            {
                data.p.ReactivePow = double.NaN;
            }
            else
            {
                data.p.ReactivePow = System.Math.Sqrt(data.p.ApparentPow * data.p.ApparentPow - data.p.ActivePow * data.p.ActivePow);

                if (q < 0)
                {
                    data.p.ReactivePow = -data.p.ReactivePow;
                }
            }

            // WP, q, WPPlus and WPMinus come from the per-element increments. WS and WQ are
            // integrated from the total S and |Q| of this cycle. The sign of this cycle's net WP
            // picks the WPsold bucket, and the totals carry over in the sigma slot's accumulator.
            if (inteStatus == IntegrateStatus.CONTINUE)
            {
                double interval = realInterval;

                power.WS = data.p.ApparentPow * interval / 3600;
                power.WQ = System.Math.Abs(data.p.ReactivePow) * interval / 3600;

                if (power.WP > 0)
                {
                    power.WPsoldPlus += power.WP;
                }
                else
                {
                    power.WPsoldMinus += power.WP;
                }
                power.WPsold = power.WPsoldPlus + power.WPsoldMinus;

                // Keeps the sigma integration time in its own accumulator, advancing it by one
                // interval per CONTINUE cycle.
                data.p.ITime = lastData.ITime + interval;

                data.p.WP = lastData.WP + power.WP;
                data.p.WPPlus = lastData.WPPlus + power.WPPlus;
                data.p.WPMinus = lastData.WPMinus + power.WPMinus;
                data.p.WPsold = lastData.WPsold + power.WPsold;
                data.p.WPsoldPlus = lastData.WPsoldPlus + power.WPsoldPlus;
                data.p.WPsoldMinus = lastData.WPsoldMinus + power.WPsoldMinus;
                data.p.q = lastData.q + power.q;
                data.p.WS = lastData.WS + power.WS;
                data.p.WQ = lastData.WQ + power.WQ;

                lastData.ITime = data.p.ITime;
                lastData.WP = data.p.WP;
                lastData.WPPlus = data.p.WPPlus;
                lastData.WPMinus = data.p.WPMinus;
                lastData.WPsold = data.p.WPsold;
                lastData.WPsoldPlus = data.p.WPsoldPlus;
                lastData.WPsoldMinus = data.p.WPsoldMinus;
                lastData.q = data.p.q;
                lastData.WS = data.p.WS;
                lastData.WQ = data.p.WQ;
            }
            else if (inteStatus == IntegrateStatus.OVERLOAD)
            {
                // OVERLOAD shows the stored totals without adding this cycle.
                data.p.ITime = lastData.ITime;
                data.p.WP = lastData.WP;
                data.p.WPPlus = lastData.WPPlus;
                data.p.WPMinus = lastData.WPMinus;
                data.p.WPsold = lastData.WPsold;
                data.p.WPsoldPlus = lastData.WPsoldPlus;
                data.p.WPsoldMinus = lastData.WPsoldMinus;
                data.p.q = lastData.q;
                data.p.WS = lastData.WS;
                data.p.WQ = lastData.WQ;
            }
        }
        #endregion

        #region 谐波计算

        /// <summary>
        /// 谐波及间谐波计算
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sigmaIndex"></param>
        /// <param name="deltaType"></param>
        /// <param name="voltageChNoList"></param>
        /// <param name="currentChNoList"></param>
        /// <param name="wiringVoltageList"></param>
        /// <param name="wiringCurrentList"></param>
        /// <param name="data"></param>
        /// <param name="smooth"></param>
        private AnalyzeData CalcHarmonicByTask(FilterDataModel filterData, int eleIndex, int sigmaIndex, int deltaType, List<int> voltageChNoList, List<int> currentChNoList, List<List<double>> wiringVoltageList,
            List<List<double>> wiringCurrentList, AnalyzeData data, ref SmoothData smooth)
        {
            // Runs CalcHarmonicFun on two tasks per element of the group (voltage at 2·k, current
            // at 2·k + 1), waits for all of them, then copies results in element order. Results
            // are anonymous objects read through dynamic, so the names used here must match those
            // built in CalcHarmonicFun.
            Task<object>[] tasks = new Task<object>[voltageChNoList.Count * 2];
            for (int k = 0; k < voltageChNoList.Count; k++)
            {
                int ind = k;

                int harmMaxOrder = functionList.ListHarmonicGroup[eleIndex + ind].HMaxOrder;
                int thdTemp = functionList.ListHarmonicGroup[eleIndex + ind].ThdFunction;

                tasks[2 * k] = Task.Factory.StartNew(() =>
                {
                    return this.CalcHarmonicFun(filterData, data, eleIndex + ind, voltageChNoList[ind], functionList.ListHarmonicGroup[eleIndex + ind], elements[ind], wiringVoltageList[ind]);

                });

                tasks[2 * k + 1] = Task.Factory.StartNew(() =>
                {
                    return this.CalcHarmonicFun(filterData, data, eleIndex + ind, currentChNoList[ind], functionList.ListHarmonicGroup[eleIndex + ind], elements[ind], wiringCurrentList[ind]);

                });
            }

            Task.WaitAll(tasks);

            // Settings for harmonic groups are indexed by absolute element (eleIndex + k), while
            // result slots follow the same numbering.
            for (int k = 0; k < voltageChNoList.Count; k++)
            {
                dynamic resultU = tasks[2 * k].Result;

                data.Harmonics[eleIndex + k].U = resultU.harmonicData;
                data.Harmonics[eleIndex + k].UFreq = resultU.freq;
                data.Harmonics[eleIndex + k].PhiU = resultU.harmPhaseData;
                data.Harmonics[eleIndex + k].Ur = resultU.pHarmR;
                data.Harmonics[eleIndex + k].Ui = resultU.pHarmI;

                // Group, subgroup, group-THD and distortion values are copied only in IEC mode,
                // and interharmonics only when the result has a slot for that element.
                if (param.IsIECMode)
                {
                    data.Harmonics[eleIndex + k].UHarmGroup = resultU.harmGroup;
                    data.Harmonics[eleIndex + k].UHarmSubGroup = resultU.harmSubGroup;
                    data.Harmonics[eleIndex + k].UThdg = resultU.thdg;
                    data.Harmonics[eleIndex + k].UThds = resultU.thdsg;

                    if(data.InterHarmonics != null && data.InterHarmonics[eleIndex + k] != null)
                    {
                        data.InterHarmonics[eleIndex + k].UIHarmGroup = resultU.iHarmGroup;
                        data.InterHarmonics[eleIndex + k].UIHarmSubGroup = resultU.iHarmSubGroup;
                        data.InterHarmonics[eleIndex + k].U5 = resultU.interHarmData;
                    }
                }

                tasks[2 * k].Dispose();

                dynamic resultI = tasks[2 * k + 1].Result;

                data.Harmonics[eleIndex + k].I = resultI.harmonicData;
                data.Harmonics[eleIndex + k].IFreq = resultI.freq;
                data.Harmonics[eleIndex + k].PhiI = resultI.harmPhaseData;
                data.Harmonics[eleIndex + k].Ir = resultI.pHarmR;
                data.Harmonics[eleIndex + k].Ii = resultI.pHarmI;

                if (param.IsIECMode)
                {
                    data.Harmonics[eleIndex + k].IHarmGroup = resultI.harmGroup;
                    data.Harmonics[eleIndex + k].IHarmSubGroup = resultI.harmSubGroup;
                    data.Harmonics[eleIndex + k].IThdg = resultI.thdg;
                    data.Harmonics[eleIndex + k].IThds = resultI.thdsg;
                    data.Harmonics[eleIndex + k].IPWHC = resultI.pwhc;
                    data.Harmonics[eleIndex + k].IPWHCg = resultI.pwhcg;
                    data.Harmonics[eleIndex + k].IPWHCs = resultI.pwhcs;
                    data.Harmonics[eleIndex + k].IPOHC = resultI.pohc;

                    if (data.InterHarmonics != null && data.InterHarmonics[eleIndex + k] != null)
                    {
                        data.InterHarmonics[eleIndex + k].IIHarmGroup = resultI.iHarmGroup;
                        data.InterHarmonics[eleIndex + k].IIHarmSubGroup = resultI.iHarmSubGroup;
                        data.InterHarmonics[eleIndex + k].I5 = resultI.interHarmData;
                    }
                }

                tasks[2 * k + 1].Dispose();


                // Phi[h] is current phase minus voltage phase for each order, wrapped into ±180.
                // The fundamental's value then replaces the element's Phase from the power step.
                int harmFuncMaxOrder = functionList.ListHarmonicGroup[eleIndex + k].HMaxOrder;
                for (int h = 0; h < harmFuncMaxOrder; h++)
                {
                    //*****************谐波相位计算*******************//
                    data.Harmonics[eleIndex + k].Phi[h] = CalcPhase(data.Harmonics[eleIndex + k].PhiI[h],
                                                     data.Harmonics[eleIndex + k].PhiU[h]);
                }

                data.Powers[eleIndex + k].p.Phase = data.Harmonics[eleIndex + k].Phi[0];
            }

            // Per-order active power is Ur·Ir + Ui·Ii, and fundamental reactive power is Ui·Ir −
            // Ur·Ii. With U = 1 + 0j and I = 0 − 1j, P is 0 and Qfnd is 1.
            for (int k = 0; k < voltageChNoList.Count; k++)
            {
                #region 谐波有效功率和无功功率计算
                if (data.Harmonics != null)
                {
                    //U、I、P、Q计算
                    data.Harmonics[eleIndex + k].P = new double[data.Harmonics[eleIndex + k].U.Length];
                    for (int i = 0; i < data.Harmonics[eleIndex + k].U.Length; i++)
                    {
                        data.Harmonics[eleIndex + k].P[i] = data.Harmonics[eleIndex + k].Ur[i] * data.Harmonics[eleIndex + k].Ir[i] + data.Harmonics[eleIndex + k].Ui[i] * data.Harmonics[eleIndex + k].Ii[i];
                    }

                    data.Harmonics[eleIndex + k].Qfnd = data.Harmonics[eleIndex + k].Ui[0] * data.Harmonics[eleIndex + k].Ir[0] - data.Harmonics[eleIndex + k].Ur[0] * data.Harmonics[eleIndex + k].Ii[0];
                }
                #endregion

            }

            //每次计算时均值计算
            for (int k = 0; k < voltageChNoList.Count; k++)
            {
                // Harmonic averaging runs only outside IEC mode, with averaging on and harmonics
                // enabled for that element in the settings given to InitAvg.
                if (!param.IsIECMode && monitorSet.AvgType != 0 && harmSetting[eleIndex + k].IsCalcHarm)
                {
                    if (monitorSet.AvgType == 1)
                    {
                        avgData.HarmItems[eleIndex + k].CalcExpAvg(data.Harmonics[eleIndex + k]);
                    }
                    else if (monitorSet.AvgType == 2)
                    {
                        avgData.HarmItems[eleIndex + k].CalcLinAvg(data.Harmonics[eleIndex + k]);
                    }
                }
            }

            for (int k = 0; k < voltageChNoList.Count; k++)
            {
                // THD covers orders up to HMaxOrder. The last argument, 0 for voltage and 1 for
                // current, selects the rated value when ThdFunction is 2.
                data.Harmonics[eleIndex + k].UThd = calcThd(data.Harmonics[eleIndex + k].U, 1, functionList.ListHarmonicGroup[eleIndex + k].HMaxOrder, functionList.ListHarmonicGroup[eleIndex + k].ThdFunction, 0);
                data.Harmonics[eleIndex + k].IThd = calcThd(data.Harmonics[eleIndex + k].I, 1, functionList.ListHarmonicGroup[eleIndex + k].HMaxOrder, functionList.ListHarmonicGroup[eleIndex + k].ThdFunction, 1);

                // Flips the element's reactive power when its sign disagrees with Qfnd. With
                // averaging on, this acts on the averaged value already copied in.
                if (data.Harmonics[eleIndex + k].Qfnd * data.Powers[eleIndex + k].p.ReactivePow < 0)
                {
                    data.Powers[eleIndex + k].p.ReactivePow = -data.Powers[eleIndex + k].p.ReactivePow;
                }

                // Fundamental apparent power from P[0] and Qfnd; 3 and 4 give 5.
                data.Harmonics[eleIndex + k].Sfnd = System.Math.Sqrt(data.Harmonics[eleIndex + k].P[0] * data.Harmonics[eleIndex + k].P[0] + data.Harmonics[eleIndex + k].Qfnd * data.Harmonics[eleIndex + k].Qfnd);
            }

            //平滑计算
            if (param.IsIECMode)
            {
                // Smooths each value against its stored previous raw and smoothed values, per
                // element and per order up to HMaxOrder.
                for (int k = 0; k < voltageChNoList.Count; k++)
                {
                    //***********************给电压、电流赋最终值***********************//
                    int functionMaxOrder = functionList.ListHarmonicGroup[eleIndex + k].HMaxOrder;
                    double value = 0.0;

                    Smooth(data.Harmonics[eleIndex + k].IPWHC, smooth.ElementData[eleIndex + k].LastIPWHC, smooth.ElementData[eleIndex + k].LastIPWHCt, out value);
                    data.Harmonics[eleIndex + k].IPWHCt = value;

                    double valueIPWHCg = 0.0;
                    Smooth(data.Harmonics[eleIndex + k].IPOHC, smooth.ElementData[eleIndex + k].LastIPOHC, smooth.ElementData[eleIndex + k].LastIPOHCt, out valueIPWHCg);
                    data.Harmonics[eleIndex + k].IPOHCt = valueIPWHCg;

                    for (int i = 0; i < functionMaxOrder; i++)
                    {
                        if (data.Harmonics != null && data.Harmonics[eleIndex + k] != null)
                        {
                            double tvalueI = 0.0;
                            Smooth(data.Harmonics[eleIndex + k].I[i], smooth.ElementData[eleIndex + k].LastI[i], smooth.ElementData[eleIndex + k].LastIt[i], out tvalueI);
                            data.Harmonics[eleIndex + k].It[i] = tvalueI;

                            double tvalueIg = 0.0;
                            Smooth(data.Harmonics[eleIndex + k].IHarmGroup[i], smooth.ElementData[eleIndex + k].LastIg[i], smooth.ElementData[eleIndex + k].LastIgt[i], out tvalueIg);
                            data.Harmonics[eleIndex + k].IHarmGt[i] = tvalueIg;

                            double tvalueIsg = 0.0;
                            Smooth(data.Harmonics[eleIndex + k].IHarmSubGroup[i], smooth.ElementData[eleIndex + k].LastIsg[i], smooth.ElementData[eleIndex + k].LastIsgt[i], out tvalueIsg);
                            data.Harmonics[eleIndex + k].IHarmSGt[i] = tvalueIsg;

                            double tvalueP = 0.0;
                            Smooth(data.Harmonics[eleIndex + k].P[i], smooth.ElementData[eleIndex + k].LastPk[i], smooth.ElementData[eleIndex + k].LastPkt[i], out tvalueP);
                            data.Harmonics[eleIndex + k].Pt[i] = tvalueP;
                        }

                        if(data.InterHarmonics != null && data.InterHarmonics[eleIndex + k] != null)
                        {
                            double tvalueIg = 0.0;
                            Smooth(data.InterHarmonics[eleIndex + k].IIHarmGroup[i], smooth.ElementData[eleIndex + k].LastIig[i], smooth.ElementData[eleIndex + k].LastIigt[i], out tvalueIg);
                            data.InterHarmonics[eleIndex + k].IIHarmGt[i] = tvalueIg;

                            double tvalueIsg = 0.0;
                            Smooth(data.InterHarmonics[eleIndex + k].IIHarmSubGroup[i], smooth.ElementData[eleIndex + k].LastIisg[i], smooth.ElementData[eleIndex + k].LastIisgt[i], out tvalueIsg);
                            data.InterHarmonics[eleIndex + k].IIHarmSGt[i] = tvalueIsg;

                           
                        }
                    }
                    double tvalueU = 0.0;
                    Smooth(data.Harmonics[eleIndex + k].IThd, smooth.ElementData[eleIndex + k].LastIthd, smooth.ElementData[eleIndex + k].LastIthdt, out tvalueU);
                    data.Harmonics[eleIndex + k].Ithdt = tvalueU;

                    double tvalueIthdg = 0.0;
                    Smooth(data.Harmonics[eleIndex + k].IThdg, smooth.ElementData[eleIndex + k].LastIthdg, smooth.ElementData[eleIndex + k].LastIthdgt, out tvalueIthdg);
                    data.Harmonics[eleIndex + k].Ithdgt = tvalueIthdg;

                    double tvalueIthds = 0.0;
                    Smooth(data.Harmonics[eleIndex + k].IThds, smooth.ElementData[eleIndex + k].LastIthdsg, smooth.ElementData[eleIndex + k].LastIthdsgt, out tvalueIthds);
                    data.Harmonics[eleIndex + k].Ithdsgt = tvalueIthds;

                    //3s均值刷新 
                    for (int h = 0; h < functionMaxOrder; h++)
                    {
                        // Writes the newest value into the last slot of each 3-second buffer
                        // before Get3sRMS reads the whole buffer.
                        smooth.ElementData[eleIndex + k].Ut3s[h][smooth.ElementData[eleIndex + k].Ut3s[h].Length - 1] = data.Harmonics[eleIndex + k].U[h];
                        data.Harmonics[eleIndex + k].Ut3s[h] = Get3sRMS(smooth.ElementData[eleIndex + k].Ut3s[h]);

                        smooth.ElementData[eleIndex + k].Ugt3s[h][smooth.ElementData[eleIndex + k].Ugt3s[h].Length - 1] = data.Harmonics[eleIndex + k].UHarmGroup[h];
                        data.Harmonics[eleIndex + k].UHarmGt3s[h] = Get3sRMS(smooth.ElementData[eleIndex + k].Ugt3s[h]);

                        smooth.ElementData[eleIndex + k].Usgt3s[h][smooth.ElementData[eleIndex + k].Usgt3s[h].Length - 1] = data.Harmonics[eleIndex + k].UHarmSubGroup[h];
                        data.Harmonics[eleIndex + k].UHarmSGt3s[h] = Get3sRMS(smooth.ElementData[eleIndex + k].Usgt3s[h]);

                        if(data.InterHarmonics != null && data.InterHarmonics[eleIndex + k] != null)
                        {
                            smooth.ElementData[eleIndex + k].Uigt3s[h][smooth.ElementData[eleIndex + k].Uigt3s[h].Length - 1] = data.InterHarmonics[eleIndex + k].UIHarmGroup[h];
                            data.InterHarmonics[eleIndex + k].UIHarmGt3s[h] = Get3sRMS(smooth.ElementData[eleIndex + k].Uigt3s[h]);

                            smooth.ElementData[eleIndex + k].Uisgt3s[h][smooth.ElementData[eleIndex + k].Uisgt3s[h].Length - 1] = data.InterHarmonics[eleIndex + k].UIHarmSubGroup[h];
                            data.InterHarmonics[eleIndex + k].UIHarmSGt3s[h] = Get3sRMS(smooth.ElementData[eleIndex + k].Uisgt3s[h]);
                        }
                    }

                    smooth.ElementData[eleIndex + k].Uthdt3s[smooth.ElementData[eleIndex + k].Uthdt3s.Length - 1] = data.Harmonics[eleIndex + k].UThd;
                    data.Harmonics[eleIndex + k].Uthdt3s = Get3sRMS(smooth.ElementData[eleIndex + k].Uthdt3s);

                    smooth.ElementData[eleIndex + k].Uthdgt3s[smooth.ElementData[eleIndex + k].Uthdgt3s.Length - 1] = data.Harmonics[eleIndex + k].UThdg;
                    data.Harmonics[eleIndex + k].UThdgt3s = Get3sRMS(smooth.ElementData[eleIndex + k].Uthdgt3s);

                    smooth.ElementData[eleIndex + k].Uthdsgt3s[smooth.ElementData[eleIndex + k].Uthdsgt3s.Length - 1] = data.Harmonics[eleIndex + k].UThds;
                    data.Harmonics[eleIndex + k].UThdsgt3s = Get3sRMS(smooth.ElementData[eleIndex + k].Uthdsgt3s);

                    // Smooths the interharmonic current entries and passes the voltage entries
                    // through their 3-second buffers, inter5HzCnt entries each.
                    if (data.InterHarmonics != null && data.InterHarmonics[eleIndex + k] != null)
                    {
                        for (int i = 0; i < inter5HzCnt; i++)
                        {
                            double tvalueI5 = 0.0;
                            Smooth(data.InterHarmonics[eleIndex + k].I5[i], smooth.ElementData[eleIndex + k].LastIi5[i], smooth.ElementData[eleIndex + k].LastIi5t[i], out tvalueI5);
                            data.InterHarmonics[eleIndex + k].I5t[i] = tvalueI5;

                            smooth.ElementData[eleIndex + k].Ui5t[i][smooth.ElementData[eleIndex + k].Ui5t[i].Length - 1] = data.InterHarmonics[eleIndex + k].U5[i];
                            data.InterHarmonics[eleIndex + k].U5t[i] = Get3sRMS(smooth.ElementData[eleIndex + k].Ui5t[i]);
                        }
                    }                    
                }
            }

            // Group harmonic totals need at least two elements. The result goes to the sigma slot
            // chosen by CreateChNoList, and in IEC mode its sequence voltages and unbalance also
            // pass through 3-second buffers.
            if (voltageChNoList.Count > 1)
            {
                SigmaHarmonicData sigmaHarmonicData = new SigmaHarmonicData(param.IsIECMode);

                List<HarmonicData> harmonicList = new List<HarmonicData>();

                for (int j = 0; j < voltageChNoList.Count; j++)
                {
                    harmonicList.Add(data.Harmonics[eleIndex + j]);
                }


                CalcSigmaHarmonicData(deltaType, harmonicList, out sigmaHarmonicData);

                data.SigmaHarmonics[sigmaIndex] = sigmaHarmonicData;

                //3s均值
                if (param.IsIECMode)
                {
                    smooth.SigmaData[sigmaIndex].Upst3s[14] = data.SigmaHarmonics[sigmaIndex].Ups;
                    data.SigmaHarmonics[sigmaIndex].Upst3s = Get3sRMS(smooth.SigmaData[sigmaIndex].Upst3s);

                    smooth.SigmaData[sigmaIndex].Unst3s[14] = data.SigmaHarmonics[sigmaIndex].Uns;
                    data.SigmaHarmonics[sigmaIndex].Unst3s = Get3sRMS(smooth.SigmaData[sigmaIndex].Unst3s);

                    smooth.SigmaData[sigmaIndex].Uzst3s[14] = data.SigmaHarmonics[sigmaIndex].Uzs;
                    data.SigmaHarmonics[sigmaIndex].Uzst3s = Get3sRMS(smooth.SigmaData[sigmaIndex].Uzst3s);

                    smooth.SigmaData[sigmaIndex].Uunbt3s[14] = data.SigmaHarmonics[sigmaIndex].Uunb;
                    data.SigmaHarmonics[sigmaIndex].Uunbt3s = Get3sRMS(smooth.SigmaData[sigmaIndex].Uunbt3s);
                }
            }

            return data;
        }

        /// <summary>
        /// Delegates to CommonFunc.Get3sRMS over the whole buffer.
        /// </summary>
        private double Get3sRMS(double[] val)
        {
            return CommonFunc.Get3sRMS(val);
        }

        /// <summary>
        /// 计算各次谐波
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ei"></param>
        /// <param name="deltaType"></param>
        /// <param name="chNo"></param>
        /// <param name="harmonicSet"></param>
        /// <param name="freqMode"></param>
        /// <param name="element"></param>
        private object CalcHarmonicFun(FilterDataModel filterData, AnalyzeData data, int ei, int chNo, HarmonicGroupDataModel harmonicSet, ProjectElementSetting element, List<double> realdata)
        {
            // Computes one channel's harmonics. The samples are linearly resampled to 20000
            // points, the native routine fills the spectrum plus the real and imaginary parts per
            // order, and magnitude and phase follow from those. In IEC mode, grouped values, group
            // THDs, PWHC and POHC are added. Orders the native call leaves untouched keep their
            // NaN start values.
            int hMaxOrder = harmonicSet.HMaxOrder;
            int thdTemp = harmonicSet.ThdFunction;
            ElementDataSourse sourse = data.ElementSourseArr[ei];

            int inter5HzCnt = CommonParams.Inter5HzCnt;

            // The spectrum length matches the fixed resampled sample count of 20000.
            double[] spectrum = new double[20000];

            double[] pHarmR = new double[hMaxOrder];
            double[] pHarmI = new double[hMaxOrder];
            double[] pWavPh = new double[inter5HzCnt];

            double[] harmPhaseData = new double[hMaxOrder];
            double[] harmGroup = new double[hMaxOrder];
            double[] harmSubGroup = new double[hMaxOrder];
            double[] interHarmData = new double[inter5HzCnt];

            double hFreq = 0.0;
            double thdg = double.NaN;
            double thdsg = double.NaN;
            double pwhc = double.NaN;
            double pwhcg = double.NaN;
            double pwhcs = double.NaN;
            double pohc = 0.0;

            #region 谐波指针赋空值和参数配置

            for (int i = 0; i < pHarmR.Length; i++)
            {
                pHarmR[i] = double.NaN;
                pHarmI[i] = double.NaN;
                harmPhaseData[i] = double.NaN;
            }

            // The element's PLL frequency is both the fundamental handed to the native routine and
            // the freq reported with the result.
            hFreq = sourse.PLLFreq;

            // devRate is the resampling factor; 4000 samples give 5. The scaled sample rate passed
            // to harmonic_cal is then round(1/Interval × 5), for example 500000 at a 0.00001 s
            // interval.
            double devRate = 20000.0 / realdata.Count;
            #endregion

            double[] rateAv = null;

            // Resampling to a fixed 20000 points gives harmonic_cal the same record length
            // whatever the window length. The rate passed with it is scaled by devRate to match.
            rateAv = LineInterp(realdata.ToArray(), 20000);

            // HarmonicMode 1 and 2 select the two interpolation modes; any other value keeps
            // HOLDON.
            HARMONIC_CAL_MODE harmMode = HARMONIC_CAL_MODE.HOLDON;

            if (param.HarmonicMode == 1)
            {
                harmMode = HARMONIC_CAL_MODE.INTERPOLAT; //零点插入法
            }
            else if (param.HarmonicMode == 2)
            {
                harmMode = HARMONIC_CAL_MODE.INTERPOLAT_LINE; //利用线性插值将非周期采样点转化为周期采样点。
            }  
            
            PQAnalyzerProxy.harmonic_cal(chNo + 1, 1.0 / filterData.Interval, hFreq * 1.4, rateAv, (uint)rateAv.Length, harmMode, (CYCLE_MODE)param.CycleMode, false, spectrum, pHarmR, pHarmI, pWavPh, param.HarmonicDevLimit, (uint)System.Math.Round(1.0 / filterData.Interval * devRate), param.HarmonicCalcWidth);

            double[] harmonicData = new double[hMaxOrder];
            for (int i = 0; i < hMaxOrder; i++)
            {
                // Magnitude is sqrt(R² + I²) and phase is atan2(I, R) in degrees; R = 3 and I = 4
                // give 5 and 53.13°.
                harmonicData[i] = System.Math.Sqrt(pHarmR[i] * pHarmR[i] + pHarmI[i] * pHarmI[i]);
                harmPhaseData[i] = System.Math.Atan2(pHarmI[i], pHarmR[i]) * 180 / System.Math.PI;
            }

            #region 间谐波分组

            double[] iHarmGroup = new double[hMaxOrder];
            double[] iHarmSubGroup = new double[hMaxOrder];

            #endregion

            if (param.IsIECMode)
            {
                // x is the number of spectrum entries per harmonic order, and order n sits at
                // index n·x. IecMode 50 gives 10 and 60 gives 12. With IecMode 0 the rounded PLL
                // frequency decides, with 55 Hz and up giving 12.
                int x = 10;
                if (param.IecMode == 0)
                {
                    if (System.Math.Round(hFreq) >= 55.0)
                    {
                        x = 12;
                    }
                    else
                    {
                        x = 10;
                    }
                }
                else if (param.IecMode == 50)
                {
                    x = 10;
                }
                else if (param.IecMode == 60)
                {
                    x = 12;
                }

                //谐波次数配置
                for (int ho = 0; ho < hMaxOrder; ho++)
                {
                    //************谐波分组处理*************//
                    harmGroup[ho] = calcHarmGroup(spectrum, x, ho + 1);
                    harmSubGroup[ho] = calcHarmSubGroup(spectrum, x, ho + 1);
                    iHarmGroup[ho] = calcIHarmGroup(spectrum, x, ho + 1);
                    iHarmSubGroup[ho] = calcIHarmSubGroup(spectrum, x, ho + 1);

                    if (data.InterHarmonics != null)
                    {
                        // The interharmonic array takes spectrum entries 1..inter5HzCnt, the
                        // entries right after index 0.
                        for (int j = 0; j < inter5HzCnt; j++)
                        {
                            interHarmData[j] = spectrum[j + 1];
                        }
                    }
                }

                // Odd channel numbers are treated as currents, so their group THD uses the rated
                // current when ThdFunction is 2.
                int thdFlag = 0;
                if (chNo % 2 > 0) //电流
                {
                    thdFlag = 1;
                }

                thdg = calcThd(harmGroup, 1, hMaxOrder, thdTemp, thdFlag);
                thdsg = calcThd(harmSubGroup, 1, hMaxOrder, thdTemp, thdFlag);

                //***********谐波总畸变和半波畸变计算***********//
                pwhc = calcPwhc(harmonicData, harmonicSet.IPWHCStart - 1, harmonicSet.IPWHCEnd - 1);
                // PWHC sums the orders IPWHCStart..IPWHCEnd, which are 1-based settings shifted to
                // 0-based indices, over raw, grouped and subgrouped magnitudes.
                pwhcg = calcPwhc(harmGroup, harmonicSet.IPWHCStart - 1, harmonicSet.IPWHCEnd - 1);
                pwhcs = calcPwhc(harmSubGroup, harmonicSet.IPWHCStart - 1, harmonicSet.IPWHCEnd - 1);
                // POHC sums only even indices, that is odd orders. Start 21 and end 39 take orders
                // 21, 23, …, 39.
                for (int ho = harmonicSet.IPOHCStart - 1; ho < harmonicSet.IPOHCEnd && ho < harmonicData.Length; ho++)
                {
                    if (ho % 2 == 0)
                    {
                        pohc += harmonicData[ho] * harmonicData[ho];
                    }
                }
                pohc = System.Math.Sqrt(pohc);
            }

            // Anonymous result type. CalcHarmonicByTask reads these names through dynamic, so
            // renaming one here breaks the copy there at run time, not at compile time.
            return new
            {
                harmonicData = harmonicData,
                interHarmData = interHarmData,
                harmPhaseData = harmPhaseData,
                pHarmR = pHarmR,
                pHarmI = pHarmI,
                freq = hFreq,
                thdg = thdg,
                thdsg = thdsg,
                pwhc = pwhc,
                pwhcg = pwhcg,
                pwhcs = pwhcs,
                pohc = pohc,
                harmGroup = harmGroup,
                harmSubGroup = harmSubGroup,
                iHarmGroup = iHarmGroup,
                iHarmSubGroup = iHarmSubGroup
            };
        }

        /// <summary>
        /// Returns distortion in percent: the root sum of squares of orders 2..max over a
        /// denominator chosen by thdFunction. 0 uses the root of all orders including the
        /// fundamental, 1 the fundamental itself, and 2 the rated voltage (type 0) or rated
        /// current. With {100, 3, 4}, mode 1 gives 5% and mode 0 about 4.99%. Any other thdFunction
        /// leaves the denominator at 0, giving infinity or NaN.
        /// </summary>
        private double calcThd(double[] data, int min, int max, int thdFunction, int type)
        {
            double calc_l = 0.0;
            double calc_m = 0.0;
            
            for (long ho = 0; ho < max; ho++)
            {
                if (ho > 0)
                {
                    calc_l += data[ho] * data[ho];
                }

                if (thdFunction == 0)
                {
                    calc_m += data[ho] * data[ho];
                }
            }

            if (thdFunction == 0)
            {
                calc_m = System.Math.Sqrt(calc_m);
            }
            else if (thdFunction == 1)
            {
                calc_m = data[0];
            }
            else if (thdFunction == 2)
            {
                if (type == 0)
                {
                    calc_m = monitorSet.RatedU;
                }
                else
                {
                    calc_m = monitorSet.RatedI;
                }
            }

            calc_l = System.Math.Sqrt(calc_l);
            return calc_l / calc_m * 100.0;
        }

        /// <summary>
        /// Root sum of squares over indices start..end inclusive, stopping at the array end; a
        /// start beyond the end gives 0.
        /// </summary>
        private double calcPwhc(double[] fft, int start, int end)
        {
            double pwhc = 0.0;
            for(int i = start; i<= end && i < fft.Length; i++)
            {
                pwhc += fft[i] * fft[i];
            }
            pwhc = System.Math.Sqrt(pwhc);
            return pwhc;
        }

        /// <summary>
        /// Subgroup is the root sum of squares of the three entries centred on the order's index; x
        /// = 10 and order 1 use 9, 10 and 11.
        /// </summary>
        private double calcHarmSubGroup(double[] fft, int x, int order)
        {
            double harmSubGroup = 0.0;
            for (int ho = order * x - 1; ho <= order * x + 1; ho++)
            {
                harmSubGroup += fft[ho] * fft[ho];
            }
            harmSubGroup = System.Math.Sqrt(harmSubGroup);

            return harmSubGroup;
        }

        /// <summary>
        /// Group takes the entries within x/2 − 1 of the order's index at full weight, plus the
        /// next entry on each side at half weight. For x = 10 and order 1, indices 6..14 count
        /// fully and 5 and 15 count half.
        /// </summary>
        private double calcHarmGroup(double[] fft, int x, int order)
        {
            double harmGroup = 0.0;
            order = order * x;

            for (int ho = order - (x / 2 - 1); ho <= order + (x / 2 - 1); ho++)
            {
                harmGroup += fft[ho] * fft[ho];
            }

            // The half-weight edge entries are shared with the neighbouring orders' groups, so
            // each entry counts once in total.
            harmGroup = harmGroup + fft[order - (x / 2 - 1) - 1] * fft[order - (x / 2 - 1) - 1] / 2;
            harmGroup = harmGroup + fft[order + (x / 2 - 1) + 1] * fft[order + (x / 2 - 1) + 1] / 2;

            harmGroup = System.Math.Sqrt(harmGroup);

            return harmGroup;
        }

        /// <summary>
        /// Interharmonic group takes the entries just above the order's index, 9 for x = 10 and 11
        /// for x = 12; order 1 with x = 10 uses 11..19.
        /// </summary>
        private double calcIHarmGroup(double[] fft, int x, int order)
        {
            double hGap = 0.0;
            int groupNum = 9;
            if (x == 12)
            {
                groupNum = 11;
            }

            order = order * x;
            for (int ho = order + 1; ho <= order + groupNum; ho++)
            {
                hGap += fft[ho] * fft[ho];
            }

            hGap = System.Math.Sqrt(hGap);

            return hGap;
        }

        /// <summary>
        /// Interharmonic subgroup leaves out the first entry above the order and the last before
        /// the next order. For order 1, x = 10 uses 12..18 and x = 12 uses 14..22.
        /// </summary>
        private double calcIHarmSubGroup(double[] fft, int x, int order)
        {
            double hGaf = 0.0;
            int groupNum = 8;
            if (x == 12)
            {
                groupNum = 10;
            }

            order = order * x;
            for (int ho = order + 2; ho <= order + groupNum; ho++)
            {
                hGaf += fft[ho] * fft[ho];
            }

            hGaf = System.Math.Sqrt(hGaf);
          
            return hGaf;
        }

        /// <summary>
        /// Resamples y to newCnt evenly spaced points by linear interpolation, keeping the first
        /// and last values. y = {0, 2, 4} resampled to 5 points uses positions 0, 0.5, 1, 1.5 and 2
        /// and gives {0, 1, 2, 3, 4}.
        /// </summary>
        private double[] LineInterp(double[] y, int newCnt)
        {
            if (y.Length == newCnt)
            {
                // Returns the input array itself, not a copy, when the lengths already match.
                return y;
            }

            double[] yp = new double[newCnt];
            double[] xp = new double[newCnt];
            int x_higher = 0;

            try
            {
                int xCnt = y.Length;
                int[] x = new int[xCnt];

                for(int i = 0; i < xCnt; i++)
                {
                    x[i] = i;
                }

                // Step between new positions in old sample units. The last position is set
                // exactly, so accumulated rounding cannot push a ceiling index past the final
                // sample.
                double xStep = (double)(xCnt - 1) / (double)(newCnt - 1);

                xp[0] = 0;
                xp[newCnt - 1] = xCnt - 1;
                for (int i = 1; i < newCnt - 1; i++)
                {
                    xp[i] = xStep * i;
                }

                for (int i = 0; i < newCnt; i++)
                {
                    // Whole-number positions copy the sample directly; other positions interpolate
                    // on the line through the neighbours below and above.
                    if ((int)xp[i] == xp[i])
                    {
                        yp[i] = y[(int)xp[i]];
                    }
                    else
                    {
                        // Position 1.5 between y[1] = 2 and y[2] = 4 uses slope 2 and offset 0,
                        // giving 3.
                        int x_lower = (int)System.Math.Floor(xp[i]);
                        x_higher = (int)System.Math.Ceiling(xp[i]);

                        double yl = y[x_lower];

                        double k = (y[x_higher] - yl) / ((double)x_higher - (double)x_lower);

                        double b = yl - k * x_lower;

                        yp[i] = k * xp[i] + b;
                    }
                }
            }
            catch
            {

            }

            return yp;
        }

        /// <summary>
        /// 谐波综合值计算
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ei"></param>
        /// <param name="fData"></param>
        /// <param name="freqMode"></param>
        /// <param name="harmonicList"></param>
        /// <param name="sigmaHarmonicData"></param>
        private void CalcSigmaHarmonicData(int wiringType, List<HarmonicData> harmonicList, out SigmaHarmonicData sigmaHarmonicData)
        {
            sigmaHarmonicData = new SigmaHarmonicData(param.IsIECMode);
            sigmaHarmonicData.Ufnd = 0.0;
            sigmaHarmonicData.Ifnd = 0.0;
            sigmaHarmonicData.Pfnd = 0.0;
            sigmaHarmonicData.Sfnd = 0.0;
            sigmaHarmonicData.Qfnd = 0.0;

            int count = harmonicList.Count;

            //求基波电压，基波有功功率，基波视在功率
            foreach (HarmonicData harmonicData in harmonicList)
            {
                sigmaHarmonicData.Ufnd += harmonicData.U[0] / count;
                sigmaHarmonicData.Ifnd += harmonicData.I[0] / count;
                sigmaHarmonicData.Pfnd += harmonicData.P[0];
                sigmaHarmonicData.Qfnd += harmonicData.Qfnd;

                // Sfnd sums the per-element apparent powers, so Lambdafnd is the total fundamental
                // P over that sum.
                sigmaHarmonicData.Sfnd += System.Math.Sqrt(harmonicData.P[0] * harmonicData.P[0] + harmonicData.Qfnd * harmonicData.Qfnd);
            }


            //求基波功率因数和三相电压不平衡度、电流不平衡度
            double p = sigmaHarmonicData.Pfnd / sigmaHarmonicData.Sfnd;

            // acos gives 0..180 degrees for a ratio within ±1, and NaN when the ratio falls
            // outside that range.
            double phi = System.Math.Acos(p) * 180 / System.Math.PI;

            if (phi > 180)
            {
                phi = phi - 360;
            }

            if (phi < -180)
            {
                phi = phi + 360;
            }

            sigmaHarmonicData.Lambdafnd = p;
            sigmaHarmonicData.Phifnd = phi;

            // Phase differences are taken against element 0, so entry 1 must exist, and entry 2 as
            // well for three-element wirings.
            sigmaHarmonicData.PhiU2U1fnd = CalcPhase(harmonicList[1].PhiU[0], harmonicList[0].PhiU[0]);
            sigmaHarmonicData.PhiI1U1fnd = CalcPhase(harmonicList[0].PhiI[0], harmonicList[0].PhiU[0]);
            sigmaHarmonicData.PhiI2I1fnd = CalcPhase(harmonicList[1].PhiI[0], harmonicList[0].PhiI[0]);
                

            if (wiringType == 4 || wiringType == 3)
            {
                sigmaHarmonicData.PhiU3U1fnd = CalcPhase(harmonicList[2].PhiU[0], harmonicList[0].PhiU[0]);
                sigmaHarmonicData.PhiI3I1fnd = CalcPhase(harmonicList[2].PhiI[0], harmonicList[0].PhiI[0]);

                // Ub1Phi and Uc1Phi are the negatives of the phase differences to phase 1.
                // Balanced phases at 0, −120 and +120 give differences −120 and 120, so Ub1Phi is
                // 120 and Uc1Phi is −120.
                double Ua1 = harmonicList[0].U[0];
                double Ub1 = harmonicList[1].U[0];
                double Ub1Phi = -sigmaHarmonicData.PhiU2U1fnd;

                double Uc1 = harmonicList[2].U[0];
                double Uc1Phi = -sigmaHarmonicData.PhiU3U1fnd;

                double Ia1 = harmonicList[0].I[0];
                double Ib1 = harmonicList[1].I[0];
                double Ib1Phi = -sigmaHarmonicData.PhiI2I1fnd;

                double Ic1 = harmonicList[2].I[0];
                double Ic1Phi = -sigmaHarmonicData.PhiI3I1fnd;

                // Wiring 4 forms the positive, negative and zero sequence from three voltages,
                // using 120° and 240° rotations and dividing each by 3. For the balanced example,
                // the positive sum is 100 and the negative and zero sums are 0, so Uunb is 0.
                if (wiringType == 4)
                {
                    double Ups1r = Ua1 + Ub1 * System.Math.Cos((Ub1Phi - 120) * System.Math.PI / 180) + Uc1 * System.Math.Cos((Uc1Phi - 240) * System.Math.PI / 180);
                    Ups1r = Ups1r / 3;
                    double Ups1i = Ub1 * System.Math.Sin((Ub1Phi - 120) * System.Math.PI / 180) + Uc1 * System.Math.Sin((Uc1Phi - 240) * System.Math.PI / 180);
                    Ups1i = Ups1i / 3;

                    double Uns1r = Ua1 + Ub1 * System.Math.Cos((Ub1Phi - 240) * System.Math.PI / 180) + Uc1 * System.Math.Cos((Uc1Phi - 120) * System.Math.PI / 180);
                    Uns1r = Uns1r / 3;
                    double Uns1i = Ub1 * System.Math.Sin((Ub1Phi - 240) * System.Math.PI / 180) + Uc1 * System.Math.Sin((Uc1Phi - 120) * System.Math.PI / 180);
                    Uns1i = Uns1i / 3;

                    double Uzs1r = Ua1 + Ub1 * System.Math.Cos((Ub1Phi) * System.Math.PI / 180) + Uc1 * System.Math.Cos((Uc1Phi) * System.Math.PI / 180);
                    Uzs1r = Uzs1r / 3;
                    double Uzs1i = Ub1 * System.Math.Sin((Ub1Phi) * System.Math.PI / 180) + Uc1 * System.Math.Sin((Uc1Phi) * System.Math.PI / 180);
                    Uzs1i = Uzs1i / 3;

                    sigmaHarmonicData.Ups = System.Math.Sqrt(Ups1r * Ups1r + Ups1i * Ups1i);
                    sigmaHarmonicData.Uns = System.Math.Sqrt(Uns1r * Uns1r + Uns1i * Uns1i);
                    sigmaHarmonicData.Uzs = System.Math.Sqrt(Uzs1r * Uzs1r + Uzs1i * Uzs1i);
                    // Unbalance is negative over positive sequence as a plain ratio. A zero
                    // positive sequence gives infinity or NaN.
                    sigmaHarmonicData.Uunb = sigmaHarmonicData.Uns / sigmaHarmonicData.Ups;
                }
                else if (wiringType == 3)
                {
                    // Wiring 3 forms the positive and negative sequence from the first two
                    // voltages only. Zero sequence is reported as NaN.
                    double Ups1r = Ua1 * System.Math.Sin(-120 * System.Math.PI / 180) - Ub1 * System.Math.Sin((180 - Ub1Phi) * System.Math.PI / 180);
                    double Ups1i = Ua1 * System.Math.Cos(-120 * System.Math.PI / 180) - Ub1 * System.Math.Cos((180 - Ub1Phi) * System.Math.PI / 180);

                    double Uns1r = Ua1 * System.Math.Sin(120 * System.Math.PI / 180) - Ub1 * System.Math.Sin((180 - Ub1Phi) * System.Math.PI / 180);
                    double Uns1i = Ua1 * System.Math.Cos(120 * System.Math.PI / 180) - Ub1 * System.Math.Cos((180 - Ub1Phi) * System.Math.PI / 180);

                    sigmaHarmonicData.Ups = System.Math.Sqrt((Ups1r * Ups1r + Ups1i * Ups1i) / 3);
                    sigmaHarmonicData.Uns = System.Math.Sqrt((Uns1r * Uns1r + Uns1i * Uns1i) / 3);
                    sigmaHarmonicData.Uzs = double.NaN;
                    sigmaHarmonicData.Uunb = sigmaHarmonicData.Uns / sigmaHarmonicData.Ups;
                }

                // Current sequence components use the same rotations as the wiring 4 voltage case,
                // for both wiring 3 and wiring 4.
                double Ips1r = Ia1 + Ib1 * System.Math.Cos((Ib1Phi - 120) * System.Math.PI / 180) + Ic1 * System.Math.Cos((Ic1Phi - 240) * System.Math.PI / 180);
                Ips1r = Ips1r / 3;
                double Ips1i = Ib1 * System.Math.Sin((Ib1Phi - 120) * System.Math.PI / 180) + Ic1 * System.Math.Sin((Ic1Phi - 240) * System.Math.PI / 180);
                Ips1i = Ips1i / 3;

                double Ins1r = Ia1 + Ib1 * System.Math.Cos((Ib1Phi - 240) * System.Math.PI / 180) + Ic1 * System.Math.Cos((Ic1Phi - 120) * System.Math.PI / 180);
                Ins1r = Ins1r / 3;
                double Ins1i = Ib1 * System.Math.Sin((Ib1Phi - 240) * System.Math.PI / 180) + Ic1 * System.Math.Sin((Ic1Phi - 120) * System.Math.PI / 180);
                Ins1i = Ins1i / 3;

                double Izs1r = Ia1 + Ib1 * System.Math.Cos((Ib1Phi) * System.Math.PI / 180) + Ic1 * System.Math.Cos((Ic1Phi) * System.Math.PI / 180);
                Izs1r = Izs1r / 3;
                double Izs1i = Ib1 * System.Math.Sin((Ib1Phi) * System.Math.PI / 180) + Ic1 * System.Math.Sin((Ic1Phi) * System.Math.PI / 180);
                Izs1i = Izs1i / 3;

                sigmaHarmonicData.Ips = System.Math.Sqrt(Ips1r * Ips1r + Ips1i * Ips1i);
                sigmaHarmonicData.Ins = System.Math.Sqrt(Ins1r * Ins1r + Ins1i * Ins1i);
                sigmaHarmonicData.Izs = System.Math.Sqrt(Izs1r * Izs1r + Izs1i * Izs1i);
                sigmaHarmonicData.Iunb = sigmaHarmonicData.Ins / sigmaHarmonicData.Ips;
            }
        }


        /// <summary>
        /// Returns phi1 − phi2 wrapped once into −180..180; 170 − (−170) = 340 becomes −20. Inputs
        /// within ±180 always end up in range.
        /// </summary>
        public static double CalcPhase(double phi1, double phi2)
        {
            double value = 0;

            value = phi1 - phi2;

            if (value < -180)
            {
                value = value + 360;
            }

            if (value > 180)
            {
                value = value - 360;
            }

            return value;
        }

        #endregion

        /// <summary>
        /// 获取同期通道
        /// </summary>
        /// <param name="i"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private ChannelDataSourse GetSynChannel(int i, AnalyzeData data)
        {
            // Synchronization 0 selects the element's own voltage. Other values map in pairs to an
            // element, with odd values picking its voltage and even values its current.
            ChannelDataSourse s = new ChannelDataSourse();

            if (elements[i].Synchronization == 0) //选择 U[1]回路
            {
                s = data.ElementSourseArr[i].UDataSourse;
            }
            else
            {
                // 1 and 2 give element 0's voltage and current, and 3 and 4 give element 1's; for
                // example 4 gives 4/2 + 0 − 1 = 1.
                int sync_rs = elements[i].Synchronization / 2 + elements[i].Synchronization % 2 - 1;
                if (elements[i].Synchronization % 2 == 0) //电流同期则s为电流
                {
                    s = data.ElementSourseArr[sync_rs].IDataSourse;
                }
                else //电压、IN、I外同期则s为电压
                {
                    s = data.ElementSourseArr[sync_rs].UDataSourse;
                }
            }

            return s;
        }

        /// <summary>
        /// Uses the same mapping as GetSynChannel, driven by the element's harmonic group setting
        /// in functionList instead of the element setting.
        /// </summary>
        private ChannelDataSourse GetHarmSynChannel(int i, AnalyzeData data)
        {
            ChannelDataSourse s = new ChannelDataSourse();

            if (functionList.ListHarmonicGroup[i].Synchronization == 0) //选择 U[1]回路
            {
                s = data.ElementSourseArr[i].UDataSourse;
            }
            else
            {
                int sync_rs = functionList.ListHarmonicGroup[i].Synchronization / 2 + functionList.ListHarmonicGroup[i].Synchronization % 2 - 1;
                if (functionList.ListHarmonicGroup[i].Synchronization % 2 == 0) //电流同期则s为电流
                {
                    s = data.ElementSourseArr[sync_rs].IDataSourse;
                }
                else //电压、IN、I外同期则s为电压
                {
                    s = data.ElementSourseArr[sync_rs].UDataSourse;
                }
            }

            return s;
        }

        /// <summary>
        /// 获取积分终了时间
        /// </summary>
        private void ReFreshInteSetting()
        {
            // Recomputes the duration in seconds from monitorSet's hour, minute and second text,
            // as Setup does. IntegrateEnd compares it with the rounded iTime.
            interAutoTime = int.Parse(monitorSet.InteHour) * 60 * 60 + int.Parse(monitorSet.InteMinute) * 60 + int.Parse(monitorSet.InteSecond);
        }

    }
}
