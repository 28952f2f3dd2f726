/*
 * Builds high-frequency harmonic calculators for each element of the system and collects their
 * tags and output data. The constructor first checks every element against the filter's tag count.
 * It then creates an HFHarmonicData only at indexes whose harmonic group has IsCalcHarm set, and
 * leaves null entries everywhere else. MakeTags and MakeData walk the same elements in the same
 * order and skip invalid elements and null entries. Each passes one running index through the
 * HFHarmonicData objects, so tag numbers and buffer positions continue from one element to the
 * next.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    public class HFAnalyzeData
    {
        private FunctionSettingDataModel functionList;
        private SystemElement systemElement;
        private int totalElementNum;
        //analyze全般のパラメータ

        private AnalyzeParam param;

        public int FreqMode { get; set; }
        public bool CanCalcHFHarmonics { get; set; }
        public HFHarmonicData[] HFHarmonics { get; set; }


        public HFAnalyzeData(SystemElement systemElement, AnalyzeParam param, MonitorSetModel monitorSet, FilterDataModel filterData, FunctionSettingDataModel functionlist)
        {
            this.param = param;
            this.functionList = functionlist;
            this.systemElement = systemElement;
            for (int index = 0; index < systemElement.ElementData.Count; index++)
            {
                this.systemElement.GetElement(index).CheckElement(filterData.TagNum);
            }
            this.totalElementNum = systemElement.ElementData.Count;
            this.HFHarmonics = new HFHarmonicData[this.totalElementNum];
            for (int index = 0; index < totalElementNum; index++)
            {
                // ListHarmonicGroup is read by element position, so it must hold at least as many
                // entries as ElementData does.
                if (functionList.ListHarmonicGroup[index].IsCalcHarm)
                {
                    this.HFHarmonics[index] = new HFHarmonicData(functionlist.ListHarmonicGroup[index].ThdFunction, param.RatedU, param.RatedI);
                }
            }
        }

        public List<TagInfo> MakeTags()
        {
            int tagIndex = 0;
            List<TagInfo> tags = new List<TagInfo>();

            for (int elementNo = 0; elementNo < this.systemElement.ElementData.Count; elementNo++)
            {
                Element element = this.systemElement.GetElement(elementNo);

                if (element.IsElementValid())
                {
                    if (this.HFHarmonics[elementNo] != null)
                    {
                        // Element numbers given to the tags are 1-based. tagIndex carries on
                        // across elements, so the tags of the next valid element start right after
                        // those of the previous one.
                        tags.AddRange(this.HFHarmonics[elementNo].MakeTags(elementNo + 1, element, ref tagIndex));
                    }
                }
            }


            return tags;
        }

        public void MakeData(byte[] buffer)
        {
            int dataIndex = 0;

            for (int elementNo = 0; elementNo < this.systemElement.ElementData.Count; elementNo++)
            {
                if (this.systemElement.GetElement(elementNo).IsElementValid())
                {
                    if (this.HFHarmonics[elementNo] != null)
                    {
                        // An element whose UHF is null writes nothing, so dataIndex advances only
                        // for elements that have UHF data.
                        if (this.HFHarmonics[elementNo].UHF != null)
                        {
                            HFHarmonics[elementNo].MakeData(buffer, ref dataIndex);
                        }
                    }
                }
            }
        }

    }
}
