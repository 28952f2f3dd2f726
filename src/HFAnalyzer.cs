/*
 * Computes, for each element with harmonics enabled, band values of the HF-filtered voltage and
 * current, plus total and fundamental harmonic levels, and keeps them smoothed across calls. Setup
 * initialises the native harmonic library and sizes the per-element frequency list; SetFreqAndVols
 * then supplies those frequencies once, and AnalyzeHFData uses one of them to choose 50 or 60 Hz
 * mode and, when it is in range, runs CalcHFHarmonic. CalcHFHarmonic starts one task per voltage
 * and current signal, all running CalcHarmonicFun, and folds the results into the shared
 * SmoothData history.
 */
using System;
using System.Collections.Generic;
using MelviRix.Power.Base;
using MelviRix.LibPQAnalyzerProxy;
using System.Threading.Tasks;
using MelviRix.Osci;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// Holds the settings, the per-element frequency list and the frequency mode between calls, so
    /// one instance must see Setup, then SetFreqAndVols, then repeated AnalyzeHFData calls.
    /// </summary>
    public class HFAnalyzer
    {
        private AnalyzeParam param = null;
        private SystemElement system = null;
        private List<ProjectElementSetting> elements = null;
        private FunctionSettingDataModel functionList = null;
        private MonitorSetModel monitorSet = null;
        /// <summary>
        /// Shared singleton that keeps each element's smoothing history from one analysis to the
        /// next; the 3 s and smoothed outputs depend on it.
        /// </summary>
        private SmoothData smooth = SmoothData.Instance;
        private FilterDataModel hfFilterData = FilterDataModel.Instance;
        private List<double> flickVols = null;
        private List<double> flickFreqs = null;
        /// <summary>
        /// Set by SetFreqAndVols and cleared by Setup; while true, later SetFreqAndVols calls
        /// change nothing.
        /// </summary>
        private bool isInitFreqAndVols = false;
        /// <summary>
        /// Holds its value between calls: AnalyzeHFData only recomputes it when analyzedTimes is 0,
        /// so later cycles keep the first choice.
        /// </summary>
        private int freqMode = 50;

        public HFAnalyzer()
        {
            this.param = null;
            this.system = null;
            this.elements = new List<ProjectElementSetting>();
            this.monitorSet = new MonitorSetModel();
            this.flickVols = new List<double>();
            this.flickFreqs = new List<double>();
        }

        /// <summary>
        /// 解析に使用するためのセットアップ
        /// </summary>
        /// <param name="param">全体で使用する解析設定</param>
        /// <param name="system">システム構成</param>
        /// <param name="elementSetting">要素</param>
        /// <returns></returns>
        public bool Setup(AnalyzeParam param,
                          SystemElement system,
                          List<ProjectElementSetting> elementSetting,
                          MonitorSetModel monitorSet)
        {
            // Stores the references passed in as they are; later calls index functionList,
            // elements and system by the same element position.
            this.param = param;
            this.system = system;
            this.elements = elementSetting;
            this.monitorSet = monitorSet;

            this.isInitFreqAndVols = false;
            // The native library reports success with 0, which is turned into this method's true
            // result at the end.
            int returnCode = PQAnalyzerProxy.harmonic_Init(MelviRix.Power.Base.CommonFunc.GetUnixTime(CommonParams.IPQCreatedDate));

            //Flick
            this.flickVols = new List<double>();
            this.flickFreqs = new List<double>();
            // One zero entry per system element, so SetFreqAndVols and AnalyzeHFData can index
            // these lists by element position.
            for (int i = 0; i < system.ElementData.Count; i++)
            {
                this.flickVols.Add(0.0);
                this.flickFreqs.Add(0.0);
            }
            
            return returnCode == 0;
        }

        public void SetFreqAndVols(double[] rmsArr, double[] freqArr)
        {
            // Only the first call after Setup copies values; rmsArr and freqArr need at least
            // system.ElementData.Count entries or the indexing throws.
            if (!this.isInitFreqAndVols)
            {
                for (int i = 0; i < this.system.ElementData.Count; i++)
                {
                    this.flickVols[i] = rmsArr[i];
                    this.flickFreqs[i] = freqArr[i];
                }
                this.isInitFreqAndVols = true;
            }
        }

        public bool GetInitFlg()
        {
            return this.isInitFreqAndVols;
        }

        public void SetFunctionList(FunctionSettingDataModel functions)
        {
            this.functionList = functions;
        }

        /// <summary>
        /// 解析を行い結果を返す。解析が行われなかった場合はfalseを返す
        /// </summary>
        /// <param name="startNo"></param>
        /// <param name="dataNum"></param>
        /// <param name="analyzedTimes"></param>
        /// <param name="pinstUpdated"></param>
        /// <param name="switchUpdated"></param>
        /// <returns>解析結果</returns>
        public bool AnalyzeHFData(FilterDataModel filterData,
                                  long startNo,
                                  int dataNum,
                                  long analyzedTimes,
                                  out HFAnalyzeData data,
                                  out bool pinstUpdated,
                                  out bool switchUpdated)
        {
            // With no tags there is nothing to analyse: the filter data is still kept, data is
            // null and the result is false.
            if (filterData.TagNum <= 0)
            {
                hfFilterData = filterData;
                data = null;
                pinstUpdated = false;
                switchUpdated = false;
                return false;
            }

            bool updateResult = false;
            pinstUpdated = false;
            switchUpdated = false;

            hfFilterData = filterData;
            // The result object is created before the range check, so callers get data even when
            // the frequency is out of range and the method returns false.
            data = new HFAnalyzeData(system, param, monitorSet, filterData, functionList);

            //フリッカの系統周波数の算出を行う
            //ハーモニクスの系統周波数と一致するようにして、実効値算出時間も一致させる
            int pllGroupChNo = (this.functionList.ListHarmonicGroup[0].Synchronization - 1) / 2;
            double pllFreq = this.flickFreqs[pllGroupChNo];
            // Harmonics are computed only for a frequency from 42.5 to 69.0 Hz inclusive; any
            // other value skips the calculation and leaves zeroed results.
            if (pllFreq >= 42.5 && pllFreq <= 69.0)
            {
                data.CanCalcHFHarmonics = true;
                if (analyzedTimes == 0)
                {
                    // IecMode 0 means pick automatically: 49.9 Hz gives 50 and 59.8 Hz gives 60,
                    // with 55.0 as the split; any other IecMode value is used as the mode
                    // directly.
                    if (this.param.IecMode == 0)
                    {
                        if (pllFreq >= 55.0)
                        {
                            this.freqMode = 60;
                        }
                        else
                        {
                            this.freqMode = 50;
                        }
                    }
                    else
                    {
                        this.freqMode = this.param.IecMode;
                    }
                }
                data.FreqMode = this.freqMode;
                CalcHFHarmonic(analyzedTimes, startNo, dataNum, data, filterData, pllFreq);
                updateResult = true;
            }
            else
            {
                data.FreqMode = this.freqMode;
                // Out of range, each enabled element still gets initialised result arrays sized
                // for the current mode, so consumers see empty values and not stale ones.
                for (int i = 0; i < this.elements.Count; i++)
                {
                    if (!this.functionList.ListHarmonicGroup[i].IsCalcHarm) continue;
                    data.HFHarmonics[i].InitHFHarmonicData(this.functionList.ListHarmonicGroup[i].HMaxOrder, this.freqMode);
                }
            }

            return updateResult;
        }

        /// <summary>
        /// Runs the voltage and current calculations for one element as two tasks and writes both
        /// into data, smoothing them the same way CalcHFHarmonic does, but without the fundamental
        /// and total smoothing or Pllf.
        /// </summary>
        private HFAnalyzeData CalcHarmonicByTask(FilterDataModel filterData,
                                                 int eleIndex,
                                                 List<double> uList,
                                                 List<double> iList,
                                                 int freqMode,
                                                 double freq,
                                                 HFAnalyzeData data)
        {
            var tasks = new[] 
            {
                Task.Factory.StartNew(()=> CalcHarmonicFun(filterData, this.functionList.ListHarmonicGroup[eleIndex], uList, freqMode, freq)),   
                Task.Factory.StartNew(()=> CalcHarmonicFun(filterData, this.functionList.ListHarmonicGroup[eleIndex], iList, freqMode, freq))
            };
            Task.WaitAll(tasks);
            // CalcHarmonicFun returns an anonymous object, so its HF, Total and Fnd members are
            // read through dynamic.
            var uobj = (dynamic)tasks[0].Result;
            tasks[0].Dispose();
            var iobj = (dynamic)tasks[1].Result;
            tasks[1].Dispose();

            //Update
            data.HFHarmonics[eleIndex].UHF = uobj.HF;
            data.HFHarmonics[eleIndex].UTotal = uobj.Total;
            data.HFHarmonics[eleIndex].Ufnd = uobj.Fnd;
            data.HFHarmonics[eleIndex].IHF = iobj.HF;
            data.HFHarmonics[eleIndex].ITotal = iobj.Total;
            data.HFHarmonics[eleIndex].Ifnd = iobj.Fnd;
            for (int i = 0; i < data.HFHarmonics[eleIndex].UHF.Length; i++)
            {
                // The newest value goes into the last slot of the element's history buffer, and
                // Get3sRMS then combines the whole buffer into the 3 s value.
                smooth.ElementData[eleIndex].UHFt3s[i][smooth.ElementData[eleIndex].UHFt3s[i].Length - 1] = data.HFHarmonics[eleIndex].UHF[i];
                data.HFHarmonics[eleIndex].UHFt3s[i] = CommonFunc.Get3sRMS(smooth.ElementData[eleIndex].UHFt3s[i]);
            }
            for (int i = 0; i < data.HFHarmonics[eleIndex].IHF.Length; i++)
            {
                double ihft = 0.0;
                // Current uses a different smoothing: the new value is combined with the stored
                // last raw and last smoothed values to give the smoothed output.
                CommonFunc.Smooth(data.HFHarmonics[eleIndex].IHF[i],
                    smooth.ElementData[eleIndex].LastIHF[i],
                    smooth.ElementData[eleIndex].LastIHFt[i],
                    out ihft);
                data.HFHarmonics[eleIndex].IHFt[i] = ihft;
            }

            return data;
        }

        /// <summary>
        /// Static, so every call of CalcHarmonicFun on any instance runs under one lock, and the
        /// parallel tasks do their native work one at a time.
        /// </summary>
        private static Object lockObject = new object();
        private Object CalcHarmonicFun(FilterDataModel filterData, HarmonicGroupDataModel harmonicSet, List<double> realdata, int freqMode, double freq)
        {
            lock (lockObject)
            {
                int hmax = harmonicSet.HMaxOrder * freqMode;
                hmax = 40 * freqMode;
                // For mode 50, hmax is 2000 and count is (9000 - 2000) / 200 = 35; for mode 60,
                // hmax is 2400 and count is 33.
                int count = (6000 + 3000 - hmax) / 200;

                double[] tmp_fft = new double[CommonDevParams.IECHighFreqSampleRate];
                double[] hf = new double[count];
                double[] data = realdata.ToArray();
                
                // fd_frq_max is 1.4 times the frequency, truncated: 50 Hz gives 70 and 59.9 Hz
                // gives 83.
                DATA_ATTR_C param_c = new DATA_ATTR_C()
                {
                    samp_rate = CommonDevParams.IECHighFreqSampleRate,
                    fd_frq_max = (UInt32)(freq * 1.4),
                    fd_dev_lmt = (uint)this.param.HarmonicDevLimit,
                    harmonic_cal_width = (uint)this.param.HarmonicCalcWidth,
                    fliterBandType = -1,
                    fliterCutoff1 = this.param.FliterCutoff1,
                    fliterCutoff2 = this.param.FliterCutoff2
                };

                int maxHarmonicOrder = harmonicSet.HMaxOrder;
                double[] haresult = new double[maxHarmonicOrder];
                // Fills tmp_fft with the spectrum and haresult with one amplitude per harmonic
                // order up to HMaxOrder, the fundamental first.
                PQAnalyzerProxy.CalcHarmonicOnly(
                    ref param_c,
                    data, (uint)data.Length,
                    tmp_fft, haresult, (ushort)maxHarmonicOrder,
                    freq);

                // Each group sums 40 consecutive spectrum entries, and the groups touch without
                // overlapping: for mode 50, group 0 is 401–440, group 1 is 441–480 and group 34 is
                // 1761–1800; mode 60 also ends at 1800.
                for (int i = 0; i < count; i++)
                {
                    int start_freq = 0;
                    int end_freq = 0;
                    if (i == 0)
                    {
                        start_freq = hmax / 5 + 1;
                        end_freq = start_freq + 39;
                    }
                    else
                    {
                        start_freq = (hmax + (200 * i)) / 5 + 1;
                        end_freq = start_freq + 39;
                    }
                    double hf_rms_value = CalcHf(tmp_fft, start_freq, end_freq);
                    hf[i] = hf_rms_value;
                }
                double rms = 0;
                // Total is the root of the summed squares of every order, the fundamental
                // included: amplitudes 230, 4 and 3 give sqrt(52925), about 230.05.
                for (int i = 0; i < maxHarmonicOrder; i++)
                {
                    rms += (haresult[i] * haresult[i]);
                }
                rms = System.Math.Sqrt(rms);

                return new
                {
                    HF = hf,
                    Total = rms,
                    Fnd = haresult[0]
                };
            }
        }

        /// <summary>
        /// FFTデータからHF実効値を求める
        /// </summary>
        /// <param name="fft">FFTデータ(単位V)</param>
        /// <param name="start">HF算出開始周波数[Hz]</param>
        /// <param name="end">HF算出終了周波数[Hz]</param>
        /// <returns>HF実効値[V]</returns>
        private double CalcHf(double[] fft, int start, int end)
        {
            // Root of the summed squares with no division by the count, so four entries of 1 give
            // 2, where CalcRms would give 1.
            double value = 0;
            for (int i = start; i <= end; i++)
            {
                value += (fft[i] * fft[i]);
            }
            return System.Math.Sqrt(value);
        }

        /// <summary>
        /// 実効値を求める
        /// </summary>
        /// <param name="data">数値配列(単位V)</param>
        /// <param name="start">実効値算出開始点</param>
        /// <param name="end">実効値算出終了点</param>
        /// <returns>実効値[V]</returns>
        private double CalcRms(double[] data, int start, int end)
        {
            double value = 0;
            for (int i = start; i <= end; i++)
            {
                value += (data[i] * data[i]);
            }
            // Dividing by the inclusive point count turns the sum into a mean square: start 0, end
            // 3 and four values of 1 give sqrt(4/4) = 1.
            value /= ((end - start) + 1);
            return System.Math.Sqrt(value);
        }

        /// <summary>
        /// 電圧・電流高調波をまとめて求めて格納する
        /// </summary>
        /// <param name="analyzedTimes"></param>
        /// <param name="startDataNo"></param>
        /// <param name="dataNum"></param>
        /// <param name="filterData"></param>
        /// <param name="freq"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private HFAnalyzeData CalcHFHarmonic(long analyzedTimes,
                                             long startDataNo,
                                             int dataNum,
                                             HFAnalyzeData data,
                                             FilterDataModel filterData,
                                             Double freq)
        {
            // Two slots per element: the even index holds the voltage task and the odd index the
            // current task.
            var tasks = new Task<Object>[2 * this.elements.Count];
            for (int i = 0; i < this.elements.Count; i++)
            {
                if (this.functionList.ListHarmonicGroup[i].IsCalcHarm)
                {
                    // Result arrays are re-initialised on every call for enabled elements, sized
                    // by HMaxOrder and the current mode.
                    data.HFHarmonics[i].InitHFHarmonicData(this.functionList.ListHarmonicGroup[i].HMaxOrder, this.freqMode);

                    // Smoothing buffers are sized from HfNum only on the first analysis, so their
                    // history carries over across later calls.
                    if (analyzedTimes == 0)
                        smooth.ElementData[i].InitHFFilterData(data.HFHarmonics[i].HfNum);

                    Element ele = system.GetElement(i);
                    List<double> uHarmList = filterData.GetCalcDataList(FilterType.HF, ele.U_ChIndex, startDataNo, dataNum);
                    List<double> iHarmList = filterData.GetCalcDataList(FilterType.HF, ele.I_ChIndex, startDataNo, dataNum);

                    // Copying the loop index makes each lambda capture its own element position.
                    int eleIndex = i;
                    tasks[2 * i] = Task.Factory.StartNew(() => CalcHarmonicFun(filterData, this.functionList.ListHarmonicGroup[eleIndex], uHarmList, this.freqMode, freq));
                    tasks[2 * i + 1] = Task.Factory.StartNew(() => CalcHarmonicFun(filterData, this.functionList.ListHarmonicGroup[eleIndex], iHarmList, this.freqMode, freq));
                }
                else
                {
                    // Disabled elements get tasks that return null, so Task.WaitAll gets no null
                    // entries; their results are never read.
                    tasks[2 * i] = Task.Factory.StartNew<Object>(() => null);
                    tasks[2 * i + 1] = Task.Factory.StartNew<Object>(() => null);
                }
            }
            Task.WaitAll(tasks);
            
            //Update      
            for (int i = 0; i < this.elements.Count; i++)
            {
                if (!this.functionList.ListHarmonicGroup[i].IsCalcHarm)
                    continue;

                var uobj = (dynamic)tasks[2 * i].Result;
                tasks[2 * i].Dispose();
                var iobj = (dynamic)tasks[2 * i + 1].Result;
                tasks[2 * i + 1].Dispose();

                data.HFHarmonics[i].UHF = uobj.HF;
                data.HFHarmonics[i].UTotal = uobj.Total;
                data.HFHarmonics[i].Ufnd = uobj.Fnd;

                data.HFHarmonics[i].IHF = iobj.HF;
                data.HFHarmonics[i].ITotal = iobj.Total;
                data.HFHarmonics[i].Ifnd = iobj.Fnd;

                // Records the frequency used for this cycle next to the element's results.
                data.HFHarmonics[i].Pllf = freq;

                for (int j = 0; j < data.HFHarmonics[i].UHF.Length; j++)
                {
                    smooth.ElementData[i].UHFt3s[j][smooth.ElementData[i].UHFt3s[j].Length - 1] = data.HFHarmonics[i].UHF[j];
                    data.HFHarmonics[i].UHFt3s[j] = CommonFunc.Get3sRMS(smooth.ElementData[i].UHFt3s[j]);
                }

                for (int j = 0; j < data.HFHarmonics[i].IHF.Length; j++)
                {

                    double ihft = 0.0;
                    CommonFunc.Smooth(data.HFHarmonics[i].IHF[j],
                        smooth.ElementData[i].LastIHF[j], smooth.ElementData[i].LastIHFt[j],
                        out ihft);
                    data.HFHarmonics[i].IHFt[j] = ihft;
                }

                // The fundamental and total voltages are also pushed into the end of their buffers
                // and turned into 3 s values, as the band values are.
                smooth.ElementData[i].UHFfndt[smooth.ElementData[i].UHFfndt.Length - 1] = data.HFHarmonics[i].Ufnd;
                data.HFHarmonics[i].Ufndt = CommonFunc.Get3sRMS(smooth.ElementData[i].UHFfndt);

                smooth.ElementData[i].UHFtotalt[smooth.ElementData[i].UHFfndt.Length - 1] = data.HFHarmonics[i].UTotal;
                data.HFHarmonics[i].UTotalt = CommonFunc.Get3sRMS(smooth.ElementData[i].UHFtotalt);

                double ifndt = 0.0;
                // The fundamental and total currents keep their own last raw and smoothed pairs,
                // separate from the per-band ones.
                CommonFunc.Smooth(data.HFHarmonics[i].Ifnd,
                    smooth.ElementData[i].LastIHFfnd, smooth.ElementData[i].LastIHFfndt,
                    out ifndt);
                data.HFHarmonics[i].Ifndt = ifndt;

                double itotalt = 0.0;
                CommonFunc.Smooth(data.HFHarmonics[i].ITotal,
                    smooth.ElementData[i].LastIHFtotal, smooth.ElementData[i].LastIHFtotalt,
                    out itotalt);
                data.HFHarmonics[i].ITotalt = itotalt;
            }

            return data;
        }
    }
}
