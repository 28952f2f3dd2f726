/*
 * Carries one channel's flicker results and turns them into tag definitions and a byte buffer.
 * MakeTags declares six tags in a fixed order, and MakeData writes six values in that same order,
 * so the two must change together. The Pinst pair does the same for one extra tag, writing one
 * element of PinstList per call. Every scalar result starts as NaN, so a value never computed
 * stays distinct from zero.
 */
using MelviRix.Power.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// 闪变数据集合
    /// </summary>
    public class FlickData
    {
        /// <summary>
        /// 瞬时闪变值
        /// </summary>
        public double PinstMax { get; set; }
        /// <summary>
        /// 瞬时闪变电压百分比
        /// </summary>
        public double FInstU { get; set; }
        /// <summary>
        /// 长闪变
        /// </summary>
        public double FLongU { get; set; }
        /// <summary>
        /// 电压稳态偏移值
        /// </summary>
        public double FDc { get; set; }
        /// <summary>
        /// 相对稳态电压变化系数
        /// </summary>
        public double FDmax { get; set; }

        /// <summary>
        /// 超过3%的时间
        /// </summary>
        public double FTdt33 { get; set; }

        /// <summary>
        /// 瞬时闪变100分位集合
        /// </summary>
        public List<double> PinstList { get; set; }

        /// <summary>
        /// 闪变数据构造函数
        /// </summary>
        public FlickData() {
            // NaN marks a value not yet computed, and MakeData passes it on as NaN rather than a
            // misleading zero.
            PinstMax = double.NaN;
            FInstU = double.NaN;
            FLongU = double.NaN;
            FDc = double.NaN;
            FDmax = double.NaN;
            FTdt33 = double.NaN;

            // Starts empty, so MakePinstData writes nothing until the list has been filled.
            PinstList = new List<double>();
        }

        /// <summary>
        /// 创建闪变的六个值
        /// </summary>
        /// <param name="elementNo"></param>
        /// <param name="tagIndex"></param>
        /// <returns></returns>
        public List<Data.Core.TagInfo> MakeTags(int elementNo, ref int tagIndex) {
            // Each tag takes F<elementNo>:<quantity> for both name arguments, e.g. element 2 gives
            // F2:Pst. tagIndex is passed by ref to each call in list order, so any change the
            // helper makes carries over to the next tag and back to the caller.
            return new List<Data.Core.TagInfo>() {
                //闪变
                    TagInfoHelper.MakeTagInfo(ref tagIndex, "F"+elementNo+":Pst", "F"+elementNo+":Pst", "", MeasureDataType.F32, 0.0, 5.0, false),
                    TagInfoHelper.MakeTagInfo(ref tagIndex, "F"+elementNo+":Plt", "F"+elementNo+":Plt", "", MeasureDataType.F32, 0.0, 5.0, false),
                    TagInfoHelper.MakeTagInfo(ref tagIndex, "F"+elementNo+":Dc", "F"+elementNo+":Dc", "%", MeasureDataType.F32, 0.0, 5.0, false),
                    TagInfoHelper.MakeTagInfo(ref tagIndex, "F"+elementNo+":Dmax", "F"+elementNo+":Dmax", "%", MeasureDataType.F32, 0.0, 5.0, false),
                    TagInfoHelper.MakeTagInfo(ref tagIndex, "F"+elementNo+":Tdt33", "F"+elementNo+":Tdt33", "ms", MeasureDataType.F32, 0.0, 5.0, false),
                    TagInfoHelper.MakeTagInfo(ref tagIndex, "F"+elementNo+":PinstMax", "F"+elementNo+":PinstMax", "", MeasureDataType.F32, 0.0, 5.0, false)
            };
        }

        /// <summary>
        /// 创建数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        public void MakeData(byte[] buffer, ref int index) {

            ///加入电压波动的值
            TagDataHelper.MakeDataBuffer(FInstU, buffer, ref index);
            // Values follow the tag order of MakeTags: FInstU above goes to the Pst slot, FLongU
            // to Plt, then Dc, Dmax, Tdt33 and PinstMax.
            TagDataHelper.MakeDataBuffer(FLongU, buffer, ref index);
            TagDataHelper.MakeDataBuffer(FDc, buffer, ref index);
            TagDataHelper.MakeDataBuffer(FDmax, buffer, ref index);
            TagDataHelper.MakeDataBuffer(FTdt33, buffer, ref index);
            TagDataHelper.MakeDataBuffer(PinstMax, buffer, ref index);
        }

        /// <summary>
        /// 单独建立P0记录事件
        /// </summary>
        /// <param name="elementNo"></param>
        /// <param name="tagIndex"></param>
        /// <returns></returns>
        public static List<Data.Core.TagInfo> MakePinstTags(int elementNo, ref int tagIndex) {
            // Static because the tag uses no instance data. Its range is 0 to 2, not the 0 to 5 of
            // the six flicker tags.
            return new List<Data.Core.TagInfo>() {
                TagInfoHelper.MakeTagInfo(ref tagIndex, "F"+elementNo+":Pinst", "F"+elementNo+":Pinst", "", MeasureDataType.F32, 0.0, 2.0, false),
            };
        }

        /// <summary>
        /// 为pinst数据创建buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="pinstIndex"></param>
        /// <param name="index"></param>
        public void MakePinstData(byte[] buffer, int pinstIndex, ref int index) {
            // An out-of-range pinstIndex writes nothing and leaves index unchanged.
            if (pinstIndex < PinstList.Count) {
                ///加入电压波动的值
                TagDataHelper.MakeDataBuffer(PinstList[pinstIndex], buffer, ref index);
            }
        }
    }
}
