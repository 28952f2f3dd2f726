/*
 * Builds the per-element measurement tag list and serialises the matching readings for one power
 * element. MakeTags describes each tag's name, unit, width and range, with voltage, current and
 * power bounds taken from the element. MakeData then writes the readings held in p into a byte
 * buffer in exactly the same order. Both methods receive index and tagIndex by reference, so any
 * advance the helpers make carries back to the caller and into the next element. The shared
 * isIecMode flag adds two trailing tags and two trailing values, so it must not change between the
 * two calls.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// Holds one element's readings in p plus the mode flag that sets how many tags and values the
    /// element contributes: 34 normally, 36 in IEC mode.
    /// </summary>
    public class PowerData
    {
        /// <summary>
        /// MakeData reads every value it writes from this object, so the caller fills it before
        /// serialising; it may also be replaced, since the setter is public.
        /// </summary>
        public PowerItem p { get; set; }

        /// <summary>
        /// Read by both MakeTags and MakeData to decide whether the last two entries are produced;
        /// a mismatch between the two calls shifts every later tag index.
        /// </summary>
        private bool isIecMode = false;

        /// <summary>
        /// The field starts as false but is always overwritten here, so the constructor argument
        /// sets the initial mode.
        /// </summary>
        public PowerData(bool isIecModel)
        {
            this.isIecMode = isIecModel;
            this.p = new PowerItem();
        }

        /// <summary>
        /// 設定 IEC 模式
        /// <para>
        /// 若啟用此模式，則會多一個 Pt1.5s，以及 PFt1.5s
        /// </para>
        /// </summary>
        /// <param name="isIec">是否為 IEC 模式。</param>
        /// <returns>無返回值。</returns>
        public void SetIecMode(bool isIec)
        {
            this.isIecMode = isIec;
        }

        /// <summary>
        /// Returns tag descriptors for element elementNo, named "E{n}:..." such as "E2:Urms" for
        /// element 2. The list order is the contract with MakeData: entry k here describes the k-th
        /// value MakeData writes, so any tag added, removed or moved here must change at the same
        /// position there. tagIndex is passed by reference to every MakeTagInfo call, so numbering
        /// continues across elements.
        /// </summary>
        public List<TagInfo> MakeTags(int elementNo, Element element, ref int tagIndex)
        {
            // Ranges come from the element and are applied symmetrically, e.g. a U_Range of 300
            // gives Urms bounds of -300 to +300.
            double urng = element.U_Range;
            double irng = element.I_Range;
            double prng = element.P_Range;
            List<TagInfo> tagList = new List<TagInfo>();
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Urms", elementNo), String.Format("E{0}:Urms", elementNo), UnitText.Volt, 6, -urng, urng, true));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Irms", elementNo), String.Format("E{0}:Irms", elementNo), UnitText.Ampere, 6, -irng, irng, true));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:P", elementNo), String.Format("E{0}:P", elementNo), UnitText.Watt, 6, -prng, prng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:S", elementNo), String.Format("E{0}:S", elementNo), UnitText.VA, 6, -prng, prng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Q", elementNo), String.Format("E{0}:Q", elementNo), UnitText.Var, 6, -prng, prng, false));
            // Power factor has no unit text and a fixed range of -1 to +1 with width 5, unlike the
            // width 6 used by the neighbouring instantaneous tags.
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:PF", elementNo), String.Format("E{0}:PF", elementNo), String.Empty, 5, -1.0, +1.0, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Phi", elementNo), String.Format("E{0}:Phi", elementNo), UnitText.Degree, 6, -180.0, +180.0, false));
            // All three frequency tags share a fixed 0 to 100 range that does not depend on the
            // element.
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:fU", elementNo), String.Format("E{0}:fU", elementNo), UnitText.Hertz, 6, 0.0, +100.00, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:fI", elementNo), String.Format("E{0}:fI", elementNo), UnitText.Hertz, 6, 0.0, +100.00, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:fPLL", elementNo), String.Format("E{0}:fPLL", elementNo), UnitText.Hertz, 6, 0.0, +100.00, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Umn", elementNo), String.Format("E{0}:Umn", elementNo), UnitText.Volt, 6, -urng, urng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Imn", elementNo), String.Format("E{0}:Imn", elementNo), UnitText.Ampere, 6, -irng, irng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Udc", elementNo), String.Format("E{0}:Udc", elementNo), UnitText.Volt, 6, -urng, urng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Idc", elementNo), String.Format("E{0}:Idc", elementNo), UnitText.Ampere, 6, -irng, irng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Uac", elementNo), String.Format("E{0}:Uac", elementNo), UnitText.Volt, 6, -urng, urng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Iac", elementNo), String.Format("E{0}:Iac", elementNo), UnitText.Ampere, 6, -irng, irng, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:U+pk", elementNo), String.Format("E{0}:U+pk", elementNo), UnitText.Volt, 6, -urng, urng, true));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:U-pk", elementNo), String.Format("E{0}:U-pk", elementNo), UnitText.Volt, 6, -urng, urng, true));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Upk", elementNo), String.Format("E{0}:Upk", elementNo), UnitText.Volt, 6, -urng, urng, true));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:I+pk", elementNo), String.Format("E{0}:I+pk", elementNo), UnitText.Ampere, 6, -irng, irng, true));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:I-pk", elementNo), String.Format("E{0}:I-pk", elementNo), UnitText.Ampere, 6, -irng, irng, true));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Ipk", elementNo), String.Format("E{0}:Ipk", elementNo), UnitText.Ampere, 6, -irng, irng, true));
            // Crest factor tags are unitless with a fixed range of ±5; MakeData computes their
            // values as peak over RMS.
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:CfU", elementNo), String.Format("E{0}:CfU", elementNo), String.Empty, 6, -5.0, +5.0, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:CfI", elementNo), String.Format("E{0}:CfI", elementNo), String.Empty, 6, -5.0, +5.0, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Time", elementNo), String.Format("E{0}:Time", elementNo), UnitText.Second, 6, 0.0, CommonParams.MaxIntegralSecond, false));
            // The bound for every integrated quantity below comes from GetMaxValue(8), using the
            // same 8 that is passed as the width argument for these tags.
            double maxintval = MelviRix.Power.Base.CommonFunc.GetMaxValue(8);
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WP", elementNo), String.Format("E{0}:WP", elementNo), UnitText.WattHr, 8, -maxintval, +maxintval, false));
            // The plus variants are bounded from 0 up and the minus variants from the negative
            // bound up to 0, while the net totals span both signs.
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WP+", elementNo), String.Format("E{0}:WP+", elementNo), UnitText.WattHr, 8, +0, +maxintval, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WP-", elementNo), String.Format("E{0}:WP-", elementNo), UnitText.WattHr, 8, -maxintval, +0, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WPsold", elementNo), String.Format("E{0}:WPsold", elementNo), UnitText.WattHr, 8, -maxintval, +maxintval, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WPsold+", elementNo), String.Format("E{0}:WPsold+", elementNo), UnitText.WattHr, 8, +0, +maxintval, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WPsold-", elementNo), String.Format("E{0}:WPsold-", elementNo), UnitText.WattHr, 8, -maxintval, +0, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:q", elementNo), String.Format("E{0}:q", elementNo), UnitText.AmpHr, 8, -maxintval, +maxintval, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WS", elementNo), String.Format("E{0}:WS", elementNo), UnitText.VAhr, 8, -maxintval, +maxintval, false));
            tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:WQ", elementNo), String.Format("E{0}:WQ", elementNo), UnitText.Varhr, 8, -maxintval, +maxintval, false));
            // IEC mode appends two tags at the very end, after WQ, so all earlier indices are the
            // same in both modes.
            if (this.isIecMode == true)
            {
                tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:Pt1.5s", elementNo), String.Format("E{0}:Pt1.5s", elementNo), UnitText.Watt, 6, -prng, prng, false));
                tagList.Add(TagInfoHelper.MakeTagInfo(ref tagIndex, String.Format("E{0}:PFt1.5s", elementNo), String.Format("E{0}:PFt1.5s", elementNo), String.Empty, 5, -1.0, +1.0, false));
            }
            return tagList;
        }

        /// <summary>
        /// Writes the element's values into buffer in the same order as MakeTags, advancing index
        /// and tagIndex through the helper calls. The two over-range flags only change the status
        /// attached to each value; the values themselves are written unchanged.
        /// </summary>
        public void MakeData(IDataProvider provider, Boolean isUOverRange, Boolean isIOverRange, byte[] buffer, ref int index, ref int tagIndex)
        {
            // Every status starts as Normal and is downgraded only by the over-range flags below.
            DataStatus upkplusStatus = DataStatus.Normal;
            DataStatus upkminusStatus = DataStatus.Normal;
            DataStatus ipkplusStatus = DataStatus.Normal;
            DataStatus ipkminusStatus = DataStatus.Normal;
            DataStatus cfStatus = DataStatus.Normal;
            DataStatus intStatus = DataStatus.Normal;
            // Voltage over-range marks the voltage peaks with their own statuses and marks every
            // derived and integrated quantity through the shared cfStatus and intStatus.
            if (isUOverRange == true)
            {
                upkplusStatus = DataStatus.RangeUPkPlus;
                upkminusStatus = DataStatus.RangeUPkMinus;
                cfStatus = DataStatus.RangeOver;
                intStatus = DataStatus.NotAvailable;
            }
            // Current over-range is checked independently of voltage; when both flags are set,
            // cfStatus and intStatus end up with the same values either branch gives, and both
            // peak sets are flagged.
            if (isIOverRange == true)
            {
                ipkplusStatus = DataStatus.RangeIPkPlus;
                ipkminusStatus = DataStatus.RangeIPkMinus;
                cfStatus = DataStatus.RangeOver;
                intStatus = DataStatus.NotAvailable;
            }
            // Urms is tagged with the positive-peak voltage status and Irms with the positive-peak
            // current status, so an over-range on either input also flags the matching RMS value.
            TagDataHelper.MakeDataBuffer(provider, p.Urms, buffer, ref index, ref tagIndex, upkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Irms, buffer, ref index, ref tagIndex, ipkplusStatus);
            // Power, power factor and phase use cfStatus, so an over-range on either voltage or
            // current flags all five.
            TagDataHelper.MakeDataBuffer(provider, p.ActivePow, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.ApparentPow, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.ReactivePow, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.PF, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Phase, buffer, ref index, ref tagIndex, cfStatus);
            // The replacement is written back into p, so the NaN remains in p after the call; on a
            // later call NaN == 0 is false and the value is left as is.
            if (p.UFreq == 0.00) { p.UFreq = Double.NaN; }   // SCPI spec 當數值為 0 時要輸出 9.91E37
            if (p.IFreq == 0.00) { p.IFreq = Double.NaN; }   // SCPI spec 當數值為 0 時要輸出 9.91E37
            if (p.fPLL == 0.00) { p.fPLL = Double.NaN; }     // SCPI spec 當數值為 0 時要輸出 9.91E37
            // Frequencies are always written with Normal status, even when an input is over range.
            TagDataHelper.MakeDataBuffer(provider, p.UFreq, buffer, ref index, ref tagIndex, DataStatus.Normal);
            TagDataHelper.MakeDataBuffer(provider, p.IFreq, buffer, ref index, ref tagIndex, DataStatus.Normal);
            TagDataHelper.MakeDataBuffer(provider, p.fPLL, buffer, ref index, ref tagIndex, DataStatus.Normal);
            // Mean, DC and AC components reuse the positive-peak status of their own input rather
            // than having statuses of their own.
            TagDataHelper.MakeDataBuffer(provider, p.Umn, buffer, ref index, ref tagIndex, upkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Imn, buffer, ref index, ref tagIndex, ipkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Udc, buffer, ref index, ref tagIndex, upkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Idc, buffer, ref index, ref tagIndex, ipkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Uac, buffer, ref index, ref tagIndex, upkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Iac, buffer, ref index, ref tagIndex, ipkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.UpkPlus, buffer, ref index, ref tagIndex, upkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.UpkMinus, buffer, ref index, ref tagIndex, upkminusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Upk, buffer, ref index, ref tagIndex, upkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.IpkPlus, buffer, ref index, ref tagIndex, ipkplusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.IpkMinus, buffer, ref index, ref tagIndex, ipkminusStatus);
            TagDataHelper.MakeDataBuffer(provider, p.Ipk, buffer, ref index, ref tagIndex, ipkplusStatus);
            // Crest factor defaults to NaN, and the comparison below is false for NaN, +Infinity
            // and Double.MaxValue, so those RMS values leave it as NaN. For example, Upk 14.14
            // over Urms 10 gives 1.414, while an RMS of 0 passes the check and the division yields
            // Infinity, or NaN when the peak is also 0.
            double cfu = Double.NaN;
            if (p.Urms < Double.MaxValue)
            {
                cfu = p.Upk / p.Urms;
            }
            double cfi = Double.NaN;
            if (p.Irms < Double.MaxValue)
            {
                cfi = p.Ipk / p.Irms;
            }
            TagDataHelper.MakeDataBuffer(provider, cfu, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, cfi, buffer, ref index, ref tagIndex, cfStatus);
            // Integration time is the only value written with explicit bounds of plus and minus
            // MaxIntegralSecond, and it keeps Normal status regardless of over-range.
            TagDataHelper.MakeDataBufferWithRange(provider, CommonParams.MaxIntegralSecond, -CommonParams.MaxIntegralSecond, p.ITime, buffer, ref index, ref tagIndex, DataStatus.Normal);
            // Net active energy WP and charge q use intStatus, which becomes NotAvailable on
            // over-range, while the signed and sold energy components and WS and WQ use cfStatus,
            // which becomes RangeOver.
            TagDataHelper.MakeDataBuffer(provider, p.WP, buffer, ref index, ref tagIndex, intStatus);
            TagDataHelper.MakeDataBuffer(provider, p.WPPlus, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.WPMinus, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.WPsold, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.WPsoldPlus, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.WPsoldMinus, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.q, buffer, ref index, ref tagIndex, intStatus);
            TagDataHelper.MakeDataBuffer(provider, p.WS, buffer, ref index, ref tagIndex, cfStatus);
            TagDataHelper.MakeDataBuffer(provider, p.WQ, buffer, ref index, ref tagIndex, cfStatus);
            // Must mirror the IEC branch in MakeTags; the two values are appended after WQ and
            // share cfStatus.
            if (this.isIecMode == true)
            {
                TagDataHelper.MakeDataBuffer(provider, p.Pt, buffer, ref index, ref tagIndex, cfStatus);
                TagDataHelper.MakeDataBuffer(provider, p.PFt, buffer, ref index, ref tagIndex, cfStatus);
            }
        }
    }
}
