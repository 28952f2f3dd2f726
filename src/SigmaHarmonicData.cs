/*
 * Holds one sigma group's fundamental-frequency values and, for wiring types 3 and 4, its
 * sequence-component and unbalance values, and turns them into a tag list and a data stream.
 * MakeSigmaTags builds the tag descriptions and MakeSigmaData writes the current values. Both walk
 * the same quantities in the same order under the same wiring and isIecMode conditions, so the
 * n-th data entry lines up with the n-th tag. The isIecMode flag is fixed at construction and adds
 * four 3-second smoothed values, each placed right after Ups, Uns, Uzs or Uunb.
 */
using System.Collections.Generic;

using MelviRix.Data.Core;
using MelviRix.Power.Base;


namespace MelviRix.Power.Math
{
    /// <summary>
    /// 按IEC标准的带谐波统计的{费率}数据包
    /// </summary>
    public class SigmaHarmonicData
    {
        /// <summary>
        /// Set only by the constructor, so an instance's tag and data layout cannot change after
        /// creation. MakeSigmaTags and MakeSigmaData both read it to decide whether the four
        /// 3-second values are included.
        /// </summary>
        private bool isIecMode = false;

        /// <summary>
        /// Every value starts as NaN, so any quantity not assigned before MakeSigmaData runs is
        /// handed to MakeDataBuffer as NaN rather than as a plausible-looking zero.
        /// </summary>
        public SigmaHarmonicData(bool isIecMode = false)
        {
            this.isIecMode = isIecMode;
            Ufnd = double.NaN;
            Ifnd = double.NaN;
            Pfnd = double.NaN;
            Sfnd = double.NaN;
            Qfnd = double.NaN;
            Lambdafnd = double.NaN;
            Phifnd = double.NaN;
            PhiU2U1fnd = double.NaN;
            PhiU3U1fnd = double.NaN;
            PhiI1U1fnd = double.NaN;
            PhiI2I1fnd = double.NaN;
            PhiI3I1fnd = double.NaN;
            // U1 有名值
            Ups = double.NaN;
            // U2 有名值
            Uns = double.NaN;
            // U0 有名值
            Uzs = double.NaN;
            // Unb 百分比
            Uunb = double.NaN;
            // I1 有名值
            Ips = double.NaN;
            // I2 有名值
            Ins = double.NaN;
            // I0 有名值
            Izs = double.NaN;
            // Iunb 百分比
            Iunb = double.NaN;
            // U1 3秒平滑均值
            Upst3s = double.NaN;
            // U2 3秒平滑均值
            Unst3s = double.NaN;
            // U0 3秒平滑均值
            Uzst3s = double.NaN;
            // Unb 3秒平滑均值
            Uunbt3s = double.NaN;
        }

        public double Ufnd { get; set; }

        public double Ifnd { get; set; }

        public double Pfnd { get; set; }

        public double Sfnd { get; set; }

        public double Qfnd { get; set; }

        /// <summary>
        /// Emitted under the tag name PFfnd. It is the sixth entry in both MakeSigmaTags and
        /// MakeSigmaData, directly after Sfnd.
        /// </summary>
        public double Lambdafnd { get; set; }

        public double Phifnd { get; set; }

        public double PhiU2U1fnd { get; set; }

        public double PhiU3U1fnd { get; set; }

        public double PhiI1U1fnd { get; set; }

        public double PhiI2I1fnd { get; set; }

        public double PhiI3I1fnd { get; set; }

        public double Ups { get; set; }

        public double Uns { get; set; }

        public double Uzs { get; set; }

        public double Uunb { get; set; }

        public double Ips { get; set; }

        public double Ins { get; set; }

        public double Izs { get; set; }

        public double Iunb { get; set; }

        /// <summary>
        /// Declared first among the 3-second values but emitted last of them, after Uunb. Emission
        /// order is set by the two methods, not by declaration order.
        /// </summary>
        public double Uunbt3s { get; set; }

        public double Upst3s { get; set; }

        public double Unst3s { get; set; }

        public double Uzst3s { get; set; }



        /// <summary>
        /// 生成一般基本对象序列
        /// </summary>
        public List<TagInfo> MakeSigmaTags(int elementNo, SigmaElement sigma, ref int tagIndex)
        {
            // elementNo is reduced by one before both lookups, so callers pass a 1-based element
            // number. The value no feeds the tag id H<no>:<quantity> and eleChar the display name
            // H_<eleChar>:<quantity>.
            string eleChar = SystemElement.GetSigmaElementName(elementNo - 1);
            string no = SystemElement.GetSigmaElementNo(elementNo - 1);
            List<TagInfo> tags = new List<TagInfo>();

            // The twelve fundamental tags are added for every wiring. Voltage uses ±URange and
            // current ±IRange, while P, Q and S all share ±PRange.
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Ufnd", "H_" + eleChar + ":" + "Ufnd", string.Empty, 6, -sigma.URange, sigma.URange, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Ifnd", "H_" + eleChar + ":" + "Ifnd", string.Empty, 6, -sigma.IRange, sigma.IRange, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Pfnd", "H_" + eleChar + ":" + "Pfnd", string.Empty, 6, -sigma.PRange, sigma.PRange, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Qfnd", "H_" + eleChar + ":" + "Qfnd", string.Empty, 6, -sigma.PRange, sigma.PRange, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Sfnd", "H_" + eleChar + ":" + "Sfnd", string.Empty, 6, -sigma.PRange, sigma.PRange, false));
            // Power factor is bounded to -1..1 and every phase angle below to -180..180 degrees,
            // independent of the sigma's ranges.
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":PFfnd", "H_" + eleChar + ":" + "PFfnd", string.Empty, 6, -1, 1, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Phifnd", "H_" + eleChar + ":" + "φfnd", "°", 6, -180, 180, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":PhiU2U1fnd", "H_" + eleChar + ":" + "PhiU2-U1fnd", "°", 6, -180, 180, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":PhiU3U1fnd", "H_" + eleChar + ":" + "PhiU3-U1fnd", "°", 6, -180, 180, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":PhiI1U1fnd", "H_" + eleChar + ":" + "PhiI1-U1fnd", "°", 6, -180, 180, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":PhiI2I1fnd", "H_" + eleChar + ":" + "PhiI2-I1fnd", "°", 6, -180, 180, false));
            tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":PhiI3I1fnd", "H_" + eleChar + ":" + "PhiI3-I1fnd", "°", 6, -180, 180, false));

            // Wiring values 3 and 4 add the sequence-component group: 8 more tags, or 12 when
            // isIecMode is set, giving 12, 20 or 24 tags in total. MakeSigmaData tests its own
            // wiringType argument, not sigma.Wiring, so callers must pass the same value or the
            // tag and data lists will not line up.
            if (sigma.Wiring == 3 || sigma.Wiring == 4)
            {
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Ups", "H_" + eleChar + ":" + "Ups", "V", 6, -sigma.URange, sigma.URange, false));

                // Each 3-second tag sits directly after its instantaneous counterpart, matching
                // the write order in MakeSigmaData.
                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Upst", "H_" + eleChar + ":" + "Upst3s", "V", 6, -sigma.URange, sigma.URange, false));
                }

                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Uns", "H_" + eleChar + ":" + "Uns", "V", 6, -sigma.URange, sigma.URange, false));

                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Unst", "H_" + eleChar + ":" + "Unst3s", "V", 6, -sigma.URange, sigma.URange, false));
                }

                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Uzs", "H_" + eleChar + ":" + "Uzs", "V", 6, -sigma.URange, sigma.URange, false));

                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Uzst", "H_" + eleChar + ":" + "Uzst3s", "V", 6, -sigma.URange, sigma.URange, false));
                }

                // Both unbalance tags pass 5 where every other tag passes 6 and carry no unit, yet
                // still use the ±URange or ±IRange limits.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Uunb", "H_" + eleChar + ":" + "Uunb", string.Empty, 5, -sigma.URange, sigma.URange, false));

                if (isIecMode)
                {
                    tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Uunbt", "H_" + eleChar + ":" + "Uunbt3s", string.Empty, 5, -sigma.URange, sigma.URange, false));
                }

                // Current sequence components have no 3-second counterparts in either mode.
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Ips", "H_" + eleChar + ":" + "Ips", "A", 6, -sigma.IRange, sigma.IRange, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Ins", "H_" + eleChar + ":" + "Ins", "A", 6, -sigma.IRange, sigma.IRange, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Izs", "H_" + eleChar + ":" + "Izs", "A", 6, -sigma.IRange, sigma.IRange, false));
                tags.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, "H" + no + ":Iunb", "H_" + eleChar + ":" + "Iunb", string.Empty, 5, -sigma.IRange, sigma.IRange, false));
            }

            return tags;
        }

        /// <summary>
        /// 生成(IEC带谐波统计)一般基本数据
        /// </summary>
        public void MakeSigmaData(IDataProvider provider, int wiringType, bool isUOverRange, bool isIOverRange, byte[] buffer, ref int index, ref int tagIndex)
        {
            // pStatus covers the power-related values and becomes Overrange when either voltage or
            // current is over range. For example, isUOverRange alone flags Ufnd, the voltage
            // angles, and P, Q, S, Lambda and Phi, while Ifnd and the current-to-current angles
            // stay Normal.
            DataStatus uStatus = DataStatus.Normal;
            DataStatus iStatus = DataStatus.Normal;
            DataStatus pStatus = DataStatus.Normal;

            if (isUOverRange)
            {
                uStatus = DataStatus.Overrange;
                pStatus = DataStatus.Overrange;
            }

            if (isIOverRange)
            {
                iStatus = DataStatus.Overrange;
                pStatus = DataStatus.Overrange;
            }

            // Values are written in exactly the tag order of MakeSigmaTags, each with its own
            // status. index and tagIndex are passed by ref through every call, so the buffer
            // position and tag number carry through to the caller.
            TagDataHelper.MakeDataBuffer(provider, Ufnd, buffer, ref index, ref tagIndex, uStatus);
            TagDataHelper.MakeDataBuffer(provider, Ifnd, buffer, ref index, ref tagIndex, iStatus);
            TagDataHelper.MakeDataBuffer(provider, Pfnd, buffer, ref index, ref tagIndex, pStatus);
            TagDataHelper.MakeDataBuffer(provider, Qfnd, buffer, ref index, ref tagIndex, pStatus);
            TagDataHelper.MakeDataBuffer(provider, Sfnd, buffer, ref index, ref tagIndex, pStatus);
            TagDataHelper.MakeDataBuffer(provider, Lambdafnd, buffer, ref index, ref tagIndex, pStatus);
            TagDataHelper.MakeDataBuffer(provider, Phifnd, buffer, ref index, ref tagIndex, pStatus);
            TagDataHelper.MakeDataBuffer(provider, PhiU2U1fnd, buffer, ref index, ref tagIndex, uStatus);
            TagDataHelper.MakeDataBuffer(provider, PhiU3U1fnd, buffer, ref index, ref tagIndex, uStatus);
            // The current-to-voltage angle takes its status from voltage, while the two
            // current-to-current angles below use iStatus.
            TagDataHelper.MakeDataBuffer(provider, PhiI1U1fnd, buffer, ref index, ref tagIndex, uStatus);
            TagDataHelper.MakeDataBuffer(provider, PhiI2I1fnd, buffer, ref index, ref tagIndex, iStatus);
            TagDataHelper.MakeDataBuffer(provider, PhiI3I1fnd, buffer, ref index, ref tagIndex, iStatus);

            // Uses the same wiring and isIecMode gates as MakeSigmaTags, so the number of entries
            // written matches the tag count: 12, 20 or 24.
            if (wiringType == 3 || wiringType == 4)
            {
                TagDataHelper.MakeDataBuffer(provider, Ups, buffer, ref index, ref tagIndex, uStatus);

                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, Upst3s, buffer, ref index, ref tagIndex, uStatus);
                }

                TagDataHelper.MakeDataBuffer(provider, Uns, buffer, ref index, ref tagIndex, uStatus);

                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, Unst3s, buffer, ref index, ref tagIndex, uStatus);
                }

                TagDataHelper.MakeDataBuffer(provider, Uzs, buffer, ref index, ref tagIndex, uStatus);

                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, Uzst3s, buffer, ref index, ref tagIndex, uStatus);
                }

                TagDataHelper.MakeDataBuffer(provider, Uunb, buffer, ref index, ref tagIndex, uStatus);

                if (isIecMode)
                {
                    TagDataHelper.MakeDataBuffer(provider, Uunbt3s, buffer, ref index, ref tagIndex, uStatus);
                }

                TagDataHelper.MakeDataBuffer(provider, Ips, buffer, ref index, ref tagIndex, iStatus);
                TagDataHelper.MakeDataBuffer(provider, Ins, buffer, ref index, ref tagIndex, iStatus);
                TagDataHelper.MakeDataBuffer(provider, Izs, buffer, ref index, ref tagIndex, iStatus);
                TagDataHelper.MakeDataBuffer(provider, Iunb, buffer, ref index, ref tagIndex, iStatus);
            }
        }
    }
}
