/*
 * Holds one sigma element's power readings and its delta readings, and turns them into tag
 * definitions and encoded tag values. MakeTags and MakeData walk the same order: 13 measured
 * quantities, then 8 energy quantities, then delta quantities that depend on the wiring value.
 * Wiring 2 adds 4, wiring 3 or 4 adds 6, and any other value adds none, giving 21, 25 or 27
 * entries. The count matches only when MakeData's wiringType equals the sigma.Wiring that MakeTags
 * used. Both methods pass tagIndex by ref through every helper call, so the caller gets its final
 * value back.
 */
using System;
using System.Collections.Generic;

using MelviRix.Power.Base;
using MelviRix.Data.Core;

namespace MelviRix.Power.Math
{
    public class SigmaPowerData
    {
        public PowerItem p { get; set; }
        public DeltaItem delta { get; set; }

        /// <summary>
        /// Creates both items up front, so p and delta are non-null unless replaced through their
        /// setters.
        /// </summary>
        public SigmaPowerData()
        {
            this.p = new PowerItem();
            this.delta = new DeltaItem();
        }

        /// <summary>
        /// elementNo is one-based; SystemElement gets elementNo - 1. Each tag key is "S" plus the
        /// returned number, a colon and the quantity, and the display name uses the returned
        /// element name the same way. Voltage, current and power tags get symmetric ranges from
        /// sigma; S and Q reuse PRange.
        /// </summary>
        public List<TagInfo> MakeTags(int elementNo, SigmaElement sigma, ref int tagIndex)
        {
            string sigmaElementNo = "S" + SystemElement.GetSigmaElementNo(elementNo - 1);
            string sigmaElementName = SystemElement.GetSigmaElementName(elementNo - 1);

            List<TagInfo> tagInfoList = new List<TagInfo>();
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Urms", sigmaElementNo), String.Format("{0}:Urms", sigmaElementName), "V", 6, -sigma.URange, sigma.URange, true));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Irms", sigmaElementNo), String.Format("{0}:Irms", sigmaElementName), "A", 6, -sigma.IRange, sigma.IRange, true));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:P", sigmaElementNo), String.Format("{0}:P", sigmaElementName), "W", 6, -sigma.PRange, sigma.PRange));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:S", sigmaElementNo), String.Format("{0}:S", sigmaElementName), "VA", 6, -sigma.PRange, sigma.PRange));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Q", sigmaElementNo), String.Format("{0}:Q", sigmaElementName), "var", 6, -sigma.PRange, sigma.PRange));
            // PF is bounded to -1..1 and Phi to -180..180 degrees, matching the values MakeData
            // computes for them.
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:PF", sigmaElementNo), String.Format("{0}:PF", sigmaElementName), "", 5, -1.0, 1.0));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Phi", sigmaElementNo), String.Format("{0}:Phi", sigmaElementName), "°", 6, -180, 180));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Umn", sigmaElementNo), String.Format("{0}:Umn", sigmaElementName), "V", 6, -sigma.URange, sigma.URange));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Imn", sigmaElementNo), String.Format("{0}:Imn", sigmaElementName), "A", 6, -sigma.IRange, sigma.IRange));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Udc", sigmaElementNo), String.Format("{0}:Udc", sigmaElementName), "V", 6, -sigma.URange, sigma.URange));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Idc", sigmaElementNo), String.Format("{0}:Idc", sigmaElementName), "A", 6, -sigma.IRange, sigma.IRange));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Uac", sigmaElementNo), String.Format("{0}:Uac", sigmaElementName), "V", 6, -sigma.URange, sigma.URange));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:Iac", sigmaElementNo), String.Format("{0}:Iac", sigmaElementName), "A", 6, -sigma.IRange, sigma.IRange));

            // All eight energy tags share this bound. The + tags are limited to 0..max and the -
            // tags to -max..0; the rest span -max..max.
            double max = MelviRix.Power.Base.CommonFunc.GetMaxValue(8);
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WP", sigmaElementNo), String.Format("{0}:WP", sigmaElementName), "Wh", 8, -max, max));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WP+", sigmaElementNo), String.Format("{0}:WP+", sigmaElementName), "Wh", 8, 0, max));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WP-", sigmaElementNo), String.Format("{0}:WP-", sigmaElementName), "Wh", 8, -max, 0));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WPsold", sigmaElementNo), String.Format("{0}:WPsold", sigmaElementName), "Wh", 8, -max, max));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WPsold+", sigmaElementNo), String.Format("{0}:WPsold+", sigmaElementName), "Wh", 8, 0, max));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WPsold-", sigmaElementNo), String.Format("{0}:WPsold-", sigmaElementName), "Wh", 8, -max, 0));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WS", sigmaElementNo), String.Format("{0}:WS", sigmaElementName), "VAh", 8, -max, max));
            tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:WQ", sigmaElementNo), String.Format("{0}:WQ", sigmaElementName), "varh", 8, -max, max));

            // Delta tags get twice the element's voltage or current range. The tag names differ by
            // wiring: wiring 2 uses the ab voltage and c current, wiring 3 uses a, b and c
            // voltages, and wiring 4 uses ab, bc and ca voltages.
            if (sigma.Wiring == 2)
            {
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUabrms", sigmaElementNo), String.Format("{0}:DeltaUabrms", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUabmn", sigmaElementNo), String.Format("{0}:DeltaUabmn", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaIcrms", sigmaElementNo), String.Format("{0}:DeltaIcrms", sigmaElementName), "A", 6, -sigma.IRange * 2, sigma.IRange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaIcmn", sigmaElementNo), String.Format("{0}:DeltaIcmn", sigmaElementName), "A", 6, -sigma.IRange * 2, sigma.IRange * 2));
            }
            else if (sigma.Wiring == 3)
            {
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUarms", sigmaElementNo), String.Format("{0}:DeltaUarms", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUamn", sigmaElementNo), String.Format("{0}:DeltaUamn", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUbrms", sigmaElementNo), String.Format("{0}:DeltaUbrms", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUbmn", sigmaElementNo), String.Format("{0}:DeltaUbmn", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUcrms", sigmaElementNo), String.Format("{0}:DeltaUcrms", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUcmn", sigmaElementNo), String.Format("{0}:DeltaUcmn", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
            }
            else if (sigma.Wiring == 4)
            {
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUabrms", sigmaElementNo), String.Format("{0}:DeltaUabrms", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUabmn", sigmaElementNo), String.Format("{0}:DeltaUabmn", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUbcrms", sigmaElementNo), String.Format("{0}:DeltaUbcrms", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUbcmn", sigmaElementNo), String.Format("{0}:DeltaUbcmn", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUcarms", sigmaElementNo), String.Format("{0}:DeltaUcarms", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
                tagInfoList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("{0}:DeltaUcamn", sigmaElementNo), String.Format("{0}:DeltaUcamn", sigmaElementName), "V", 6, -sigma.URange * 2, sigma.URange * 2));
            }

            return tagInfoList;
        }

        /// <summary>
        /// Writes values in the exact order of MakeTags. buffer, index and tagIndex thread through
        /// every MakeDataBuffer call.
        /// </summary>
        public void MakeData(IDataProvider provider, int wiringType, bool isUOverRange, bool isIOverRange, byte[] buffer, ref int index, ref int tagIndex)
        {
            DataStatus statusU = DataStatus.Ok;
            DataStatus statusI = DataStatus.Ok;
            DataStatus statusP = DataStatus.Ok;

            // Over-range input flags its own channel as out of range and marks every power-derived
            // value as Nan. Either flag alone is enough to mark power, energy and delta values as
            // Nan.
            if (isUOverRange)
            {
                statusU = DataStatus.ValueOutOfRange;
                statusP = DataStatus.Nan;
            }

            if (isIOverRange)
            {
                statusI = DataStatus.ValueOutOfRange;
                statusP = DataStatus.Nan;
            }

            TagDataHelper.MakeDataBuffer(provider, p.Urms, buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, p.Irms, buffer, ref index, ref tagIndex, statusI);
            TagDataHelper.MakeDataBuffer(provider, p.ActivePow, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.ApparentPow, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.ReactivePow, buffer, ref index, ref tagIndex, statusP);
            // Power factor is P divided by S. When P and S are both 0 it is NaN. With S 0 and P
            // nonzero it is infinite, Acos then gives a NaN angle, and pf itself stays infinite.
            double pf = p.ActivePow / p.ApparentPow;
            // Acos returns 0..180 degrees. The sign is then set from reactive power: a positive
            // product with Q makes the angle negative. Example: P 80, S 100 gives pf 0.8 and about
            // 36.87°; with Q 60 it becomes -36.87, and with Q -60 it stays 36.87.
            double thita = System.Math.Acos(pf) * 180 / System.Math.PI;
            if (thita * p.ReactivePow > 0)
            {
                thita *= -1;
            }
            // A NaN pf marks both PF and Phi as Nan; otherwise they take the power status.
            DataStatus statusPf = double.IsNaN(pf) ? DataStatus.Nan : statusP;
            TagDataHelper.MakeDataBuffer(provider, pf, buffer, ref index, ref tagIndex, statusPf);
            TagDataHelper.MakeDataBuffer(provider, thita, buffer, ref index, ref tagIndex, statusPf);
            TagDataHelper.MakeDataBuffer(provider, p.Umn, buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, p.Imn, buffer, ref index, ref tagIndex, statusI);
            TagDataHelper.MakeDataBuffer(provider, p.Udc, buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, p.Idc, buffer, ref index, ref tagIndex, statusI);
            TagDataHelper.MakeDataBuffer(provider, p.Uac, buffer, ref index, ref tagIndex, statusU);
            TagDataHelper.MakeDataBuffer(provider, p.Iac, buffer, ref index, ref tagIndex, statusI);
            TagDataHelper.MakeDataBuffer(provider, p.WP, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.WPPlus, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.WPMinus, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.WPsold, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.WPsoldPlus, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.WPsoldMinus, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.WS, buffer, ref index, ref tagIndex, statusP);
            TagDataHelper.MakeDataBuffer(provider, p.WQ, buffer, ref index, ref tagIndex, statusP);

            // The branches mirror MakeTags, so the number and order of values match only for the
            // same wiring value. Delta values, voltages included, carry the power status.
            if (wiringType == 2)
            {
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUabrms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUabmn, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaIcrms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaIcmn, buffer, ref index, ref tagIndex, statusP);
            }
            else if (wiringType == 3)
            {
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUarms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUamn, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUbrms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUbmn, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUcrms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUcmn, buffer, ref index, ref tagIndex, statusP);
            }
            else if (wiringType == 4)
            {
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUabrms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUabmn, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUbcrms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUbcmn, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUcarms, buffer, ref index, ref tagIndex, statusP);
                TagDataHelper.MakeDataBuffer(provider, delta.DeltaUcamn, buffer, ref index, ref tagIndex, statusP);
            }
        }
    }
}
