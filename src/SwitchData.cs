/*
 * Holds flicker values for one element and exposes four of them in two matching forms: MakeTags
 * builds tag descriptors and MakeData writes the values into a byte buffer. Both walk FDmax, Kf,
 * Ku and C in the same order and pass a shared cursor by ref, so tag positions and buffer slots
 * line up only while that order is kept.
 */
using MelviRix.Data.Core;
using MelviRix.Power.Base;
using System.Collections.Generic;

namespace MelviRix.Power.Math
{
    public class SwitchData
    {
        public double FDmax
        {
            get; set;
        }
        public double FKf
        {
            get; set;
        }
        public double FKu
        {
            get; set;
        }
        public double C
        {
            get; set;
        }
        public double P
        {
            get; set;
        }

        /// <summary>
        /// NaN marks every value as not yet set until a caller assigns it.
        /// </summary>
        public SwitchData()
        {
            FDmax = double.NaN;
            FKf = double.NaN;
            FKu = double.NaN;
            P = double.NaN;
            C = double.NaN;
        }

        public List<TagInfo> MakeTags(int elementNo, ref int tagIndex)
        {
            // Names come from elementNo: element 3 gives FS3:Dmax, FS3:Kf, FS3:Ku and FS3:C, and
            // tagIndex is handed through each call in that order.
            return new List<TagInfo>()
            {
                //1-2
                TagInfoHelper.MakeTagInfo(ref tagIndex, $"FS{elementNo}:Dmax", $"FS{elementNo}:Dmax", "%", 4, 0, 5, false),
                TagInfoHelper.MakeTagInfo(ref tagIndex, $"FS{elementNo}:Kf", $"FS{elementNo}:Kf", "", 4, 0, 5, false),
                TagInfoHelper.MakeTagInfo(ref tagIndex, $"FS{elementNo}:Ku", $"FS{elementNo}:Ku", "", 4, 0, 5, false),
                //필터 기준용량
                TagInfoHelper.MakeTagInfo(ref tagIndex, $"FS{elementNo}:C", $"FS{elementNo}:C", "", 4, 0, 5, false),
            };
        }


        /// <summary>
        /// The write order here must stay the same as the tag order in MakeTags, with index carried
        /// from one call to the next.
        /// </summary>
        public void MakeData(byte[] buffer, ref int index)
        {
            TagDataHelper.MakeDataBuffer(this.FDmax, buffer, ref index);  //FS500_FDmax "[%] NB: FLICKERmax (최대순시변동률)" 
            TagDataHelper.MakeDataBuffer(this.FKf, buffer, ref index);  //FS501_FKf "[개] NB: Kf factor (UIT on / UCD off)
            TagDataHelper.MakeDataBuffer(this.FKu, buffer, ref index);  //FS502_FKu "[개] NB: Ku factor (UIT off / UCD on)" 
            TagDataHelper.MakeDataBuffer(this.C, buffer, ref index);  //FS504_C "[kVar] NB: Cx (flicker기준용량)" B1740
        }
    }
}
