/*
 * Holds one efficiency value and exposes it as a single percent tag and its data value.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    public class ETAData
    {
        public double ETA { get; set; }

        public ETAData()
        {
            // NaN until ETA is assigned, so an unset efficiency is written as NaN.
            ETA = Double.NaN;
        }

        public List<TagInfo> MakeTags(int elementNo, ETAElement Eta, ref int tagIndex)
        {
            // The name lookup takes a 0-based index, so element number 1 maps to index 0.
            string etaElementName = SystemElement.GetETAElementName(elementNo - 1);
            return new List<TagInfo>()
                {
                    TagInfoHelper.MakeTagInfo(ref tagIndex,
                        string.Format("{0}", etaElementName),
                        string.Format("{0}:效率", etaElementName),
                        "%", 1,
                        -(Eta.PRange),
                        (Eta.PRange),
                        false)
                };

        }

        public void MakeData(byte[] buffer, ref int index)
        {
            // Multiplied by 100 to match the "%" unit, so 0.95 is written as 95.
            TagDataHelper.MakeDataBuffer(ETA * 100, buffer, ref index);
        }
    }
}
