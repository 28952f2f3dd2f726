/*
 * Holds per-element power, harmonic and interharmonic result objects, plus result objects for the
 * sum groups, and turns them into a tag list and a byte buffer. The constructor sizes every array
 * from the element and sum-group counts of the SystemElement and builds one result object per
 * slot. MakeTags lists the tags and MakeData writes the values. Both walk the valid elements first
 * and the valid sum groups second, passing one shared tag index by reference. MakeData also sets
 * the over-range flags, forwards them to each result object and combines them for the sum groups.
 */
using MelviRix.Data.Core;
using MelviRix.Power.Base;
using System;
using System.Collections.Generic;

namespace MelviRix.Power.Math
{
    public class AnalyzeData
    {
        /// <summary>
        /// Source of the element and sum-group definitions; its counts fix the length of every
        /// array here.
        /// </summary>
        SystemElement systemElement;
        /// <summary>
        /// Per-element harmonic settings, indexed by element position, so it must hold at least one
        /// entry per element.
        /// </summary>
        FunctionSettingDataModel functionList;
        MonitorSetModel monitorSet;
        /// <summary>
        /// Passed only to the interharmonic objects when building their tags and data.
        /// </summary>
        bool isIHF;

        /// <summary>
        /// 元素Flag
        /// </summary>
        public ElementDataSourse[] ElementSourseArr { get; set; }

        /// <summary>
        /// 档点结束（最小）
        /// </summary>
        public long MinEndDataNo { get; set; }

        /// <summary>
        /// 档点结束（最大）
        /// </summary>
        public long MaxEndDataNo { get; set; }

        /// <summary>
        /// 向电压输入端子施加过大电压，是否测量超出被测量表示范围
        /// </summary>
        public bool[] IsUOverRange { get; set; }

        /// <summary>
        /// 向电流输入端子施加过大的输入信号，是否测量超出被测量表示范围
        /// </summary>
        public bool[] IsIOverRange { get; set; }

        /// <summary>
        /// 功率数据
        /// </summary>
        public PowerData[] Powers { get; set; }

        /// <summary>
        /// 谐波数据
        /// </summary>
        public HarmonicData[] Harmonics { get; set; }

        /// <summary>
        /// 间谐波数据
        /// </summary>
        public InterHarmonicData[] InterHarmonics { get; set; }

        /// <summary>
        /// 求和功率数据
        /// </summary>
        public SigmaPowerData[] SigmaPowers { get; set; }
        /// <summary>
        /// 求和谐波数据
        /// </summary>
        public SigmaHarmonicData[] SigmaHarmonics { get; set; }

        /// <summary>
        /// 频率值测量的基准通道
        /// </summary>
        public int FreqMode { get; set; }

        /// <summary>
        /// 是否是Iec架构
        /// </summary>
        bool isIecMode;

        /// <summary>
        /// Element count taken in the constructor; it sizes Harmonics, InterHarmonics, Powers and
        /// both over-range arrays.
        /// </summary>
        int totalElementNum;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="param"></param>
        public AnalyzeData(SystemElement systemElement, AnalyzeParam param, MonitorSetModel monitorSet, FilterDataModel filterData, FunctionSettingDataModel functionlist, bool isIHF = false)
        {
            MinEndDataNo = 0;
            MaxEndDataNo = 0;

            this.systemElement = systemElement;
            this.functionList = functionlist;
            this.monitorSet = monitorSet;
            this.isIHF = isIHF;

            for (int i = 0; i < systemElement.ElementData.Count; i++)
            {
                // Each element is checked against the filter's tag number before any result
                // objects are built.
                this.systemElement.GetElement(i).CheckElement(filterData.TagNum);
            }

            // 元素的档点结束
            ElementSourseArr = new ElementDataSourse[systemElement.ElementData.Count];
            for (int i = 0; i < ElementSourseArr.Length; i++) ElementSourseArr[i] = new ElementDataSourse();

            totalElementNum = systemElement.ElementData.Count;

            // 总是创建
            Harmonics = new HarmonicData[totalElementNum];

            // 如果是Iec架构才创建
            if (param.IsIECMode)
            {
                // Only set inside this branch, so it stays false when the parameters are not in
                // IEC mode.
                isIecMode = param.IsIECMode;

                // Outside IEC mode InterHarmonics stays null, and the later null checks then skip
                // interharmonic tags and data.
                InterHarmonics = new InterHarmonicData[totalElementNum];
            }


            IsUOverRange = new bool[totalElementNum];
            IsIOverRange = new bool[totalElementNum];


            Powers = new PowerData[totalElementNum];
            // 根据通道数创建
            for (int i = 0; i < totalElementNum; i++)
            {
                if (Harmonics != null)
                {
                    // The maximum order and THD setting come from the harmonic group at the same
                    // index as the element.
                    Harmonics[i] = new HarmonicData(functionList.ListHarmonicGroup[i].HMaxOrder, functionlist.ListHarmonicGroup[i].ThdFunction, param.RatedU, param.RatedI, param.RatedP, param.IsIECMode);
                }
                if (InterHarmonics != null)
                {
                    InterHarmonics[i] = new InterHarmonicData(i, functionList.ListHarmonicGroup[i].HMaxOrder, functionlist.ListHarmonicGroup[i].ThdFunction, param.RatedU, param.RatedI, param.RatedP, param.IsIECMode);
                }

                IsUOverRange[i] = false;
                IsIOverRange[i] = false;

                Powers[i] = new PowerData(param.IsIECMode);
            }



            // 求和数据
            SigmaPowers = new SigmaPowerData[systemElement.SigmaElementData.Count];
            // Sum-group arrays are sized separately from the element arrays, with one power and
            // one harmonic object per sum group.
            SigmaHarmonics = new SigmaHarmonicData[systemElement.SigmaElementData.Count];
            for (int i = 0; i < systemElement.SigmaElementData.Count; i++)
            {
                SigmaPowers[i] = new SigmaPowerData();
                SigmaHarmonics[i] = new SigmaHarmonicData(param.IsIECMode);
            }
        }

        /// <summary>
        /// 设置Iec模式
        /// </summary>
        /// <param name="isIec"></param>
        public void SetIecMode(bool isIec)
        {
            // Only the PowerData objects receive the new mode here; the harmonic objects keep the
            // mode given to the constructor.
            for (int i = 0; i < Powers.Length; i++)
            {
                Powers[i].SetIecMode(isIec);
            }
        }


        /// <summary>
        /// 生成所有Tag
        /// </summary>
        /// <returns></returns>
        public List<TagInfo> MakeTags()
        {
            // Running counter passed by reference through every MakeTags call in turn, across
            // elements and sum groups alike.
            int tagIndex = 0;
            List<TagInfo> list = new List<TagInfo>();

            for (int i = 0; i < systemElement.ElementData.Count; i++)
            {
                Element element = systemElement.GetElement(i);
                // Invalid elements contribute no tags; tag names use the 1-based element number,
                // so index 0 becomes element 1.
                if (element.IsElementValid())
                {
                    list.AddRange(Powers[i].MakeTags(i + 1, element, ref tagIndex));

                    if (Harmonics != null && Harmonics[i] != null)
                    {
                        list.AddRange(Harmonics[i].MakeTags(functionList.ListHarmonicGroup[i].IsCalcHarm, i + 1, element, ref tagIndex));
                    }

                    if (InterHarmonics != null && InterHarmonics[i] != null)
                    {
                        list.AddRange(InterHarmonics[i].MakeTags(functionList.ListHarmonicGroup[i].IsCalcHarm, isIHF, element, ref tagIndex));
                    }
                }
            }

            // Sum-group tags are appended only after all element tags.
            for (int i = 0; i < systemElement.SigmaElementData.Count; i++)
            {
                SigmaElement sigmaElement = systemElement.GetSigmaElement(i);
                if (sigmaElement.IsElementValid())
                {
                    list.AddRange(SigmaPowers[i].MakeTags(i + 1, sigmaElement, ref tagIndex));

                    if (SigmaHarmonics != null && SigmaHarmonics[i] != null)
                    {
                        list.AddRange(SigmaHarmonics[i].MakeSigmaTags(i + 1, sigmaElement, ref tagIndex));
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// 组织数据好
        /// </summary>
        /// <param name="buffer"></param>
        public void MakeData(IDataProvider provider, byte[] buffer)
        {
            // Buffer offset and tag counter, both carried by reference through the writers in the
            // same order and with the same validity checks as MakeTags. The buffer layout
            // therefore depends on the same elements and sum groups being valid as when the tags
            // were made.
            int dataIndex = 0;
            int tagIndex = 0;

            for (int i = 0; i < systemElement.ElementData.Count; i++)
            {
                Element element = systemElement.GetElement(i);

                if (element.IsElementValid())
                {
                    #region 向电压输入端子施加过大电压，是否测量超出被测量表示范围

                    // Voltage is over range when RMS exceeds range × 0.6 × 1.4 or peak exceeds
                    // range × 0.6 × 2.6; for a 300 V range the limits are 252 V RMS and 468 V
                    // peak. The test reads the values held in Powers[i] before this call's
                    // Powers[i].MakeData. A flag that has been set is never cleared by this
                    // method.
                    if ((Powers[i].p.Urms > element.U_Range * 0.6 * 1.4) || Powers[i].p.Upk > element.U_Range * 0.6 * 2.6)
                    {
                        IsUOverRange[i] = true;
                    }

                    #endregion

                    #region 向电流输入端子施加过大的输入信号，是否测量超出被测量表示范围

                    // Current uses the factor 0.5 instead of 0.6; for a 5 A range the limits are
                    // 3.5 A RMS and 6.5 A peak.
                    if (Powers[i].p.Irms > element.I_Range * 0.5 * 1.4 || Powers[i].p.Ipk > element.I_Range * 0.5 * 2.6)
                    {
                        IsIOverRange[i] = true;
                    }

                    #endregion

                    Powers[i].MakeData(provider, IsUOverRange[i], IsIOverRange[i], buffer, ref dataIndex, ref tagIndex);

                    if (Harmonics != null && Harmonics[i] != null)
                    {
                        Harmonics[i].MakeData(provider, functionList.ListHarmonicGroup[i].IsCalcHarm, IsUOverRange[i], IsIOverRange[i], buffer, ref dataIndex, ref tagIndex);
                    }

                    if (InterHarmonics != null && InterHarmonics[i] != null)
                    {
                        // The interharmonic writer also receives this element's harmonic object.
                        InterHarmonics[i].MakeData(provider, Harmonics[i], functionList.ListHarmonicGroup[i].IsCalcHarm, isIHF, IsUOverRange[i], IsIOverRange[i], buffer, ref dataIndex, ref tagIndex);
                    }
                }
            }

            for (int i = 0; i < systemElement.SigmaElementData.Count; i++)
            {
                SigmaElement sigmaElement = systemElement.GetSigmaElement(i);
                if (sigmaElement.IsElementValid())
                {
                    //求和组的元素中有一个超出范围，则求和组超出范围
                    bool isUOverRange = false;
                    bool isIOverRange = false;
                    // A Wiring value above 2 covers three consecutive elements from EAIndex,
                    // otherwise two; with EAIndex 0 and Wiring 3, the loop checks elements 0, 1
                    // and 2. These indexes must lie inside the element arrays.
                    for (int k = sigmaElement.EAIndex; k < sigmaElement.EAIndex + (sigmaElement.Wiring > 2 ? 3 : 2); k++)
                    {
                        isUOverRange |= IsUOverRange[k];
                        isIOverRange |= IsIOverRange[k];
                    }

                    SigmaPowers[i].MakeData(provider, sigmaElement.Wiring, isUOverRange, isIOverRange, buffer, ref dataIndex, ref tagIndex);

                    if (SigmaHarmonics != null && SigmaHarmonics[i] != null)
                    {
                        SigmaHarmonics[i].MakeSigmaData(provider, sigmaElement.Wiring, isUOverRange, isIOverRange, buffer, ref dataIndex, ref tagIndex);
                    }
                }
            }
        }
    }
}
