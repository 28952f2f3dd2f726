/*
 * Copies the latest interval's power, harmonic, inter-harmonic and high-frequency results into the
 * shared SmoothData singleton, one ElementData or SigmaData slot per array index, and advances its
 * 15-slot rolling buffers. Each rolling buffer is shifted left by one on every call, so the oldest
 * value drops out and the newest slot, index 14, is set to NaN. SetSmoothData handles the main
 * analysis result and SetHFSmoothData the high-frequency one, but both write into the same
 * ElementData entries. Every target array must already hold at least as many entries as the source
 * arrays iterated over, and each rolling buffer needs at least 15 slots.
 */
using MelviRix.Power.Base;
using System;

namespace MelviRix.Power.Math
{
    public static class SmoothHelper
    {
        /// <summary>
        /// Read once when the class is initialized, so a later change to CommonParams.Inter5HzCnt
        /// is not seen here. It sets how many 5 Hz inter-harmonic bins are copied and shifted,
        /// whatever the length of the source arrays.
        /// </summary>
        private static int inter5HzCnt = CommonParams.Inter5HzCnt;
        /// <summary>
        /// Cached reference to the singleton, so every call mutates the same shared state rather
        /// than returning anything.
        /// </summary>
        private static SmoothData smooth = SmoothData.Instance;

        /// <summary>
        /// 마지막 데이터 설정。 main으로 부터 받은 DataARU
        /// </summary>
        public static void SetSmoothData(AnalyzeData data)
        {
            // The power index doubles as the ElementData index, so ElementData must have at least
            // data.Powers.Length entries or an IndexOutOfRangeException is thrown.
            for (int i = 0; i < data.Powers.Length; i++)
            {
                //마지막 구간 파워, 역률. P, Pt, PF, PFt
                smooth.ElementData[i].LastP = data.Powers[i].p.ActivePow;
                smooth.ElementData[i].LastPt = data.Powers[i].p.Pt;
                smooth.ElementData[i].LastPF = data.Powers[i].p.PF;
                smooth.ElementData[i].LastPFt = data.Powers[i].p.PFt;
            } //for i < 3상

            // A null harmonic entry is skipped entirely: its Last values keep the previous call's
            // data and its rolling buffers are not shifted for this call.
            for (int i = 0; i < data.Harmonics.Length; i++)
            {
                //Base대역 항목
                if (data.Harmonics[i] != null)
                {
                    //마지막 구간 고조파 왜형율. data.Harmonics[i].iThdt = 맨 마지막 값이 들여온다.
                    smooth.ElementData[i].LastIPWHC = data.Harmonics[i].IPWHC;
                    smooth.ElementData[i].LastIPWHCt = data.Harmonics[i].IPWHCt;
                    smooth.ElementData[i].LastIPOHC = data.Harmonics[i].IPOHC;
                    smooth.ElementData[i].LastIPOHCt = data.Harmonics[i].IPOHCt;
                    smooth.ElementData[i].LastIthd = data.Harmonics[i].IThd;
                    smooth.ElementData[i].LastIthdt = data.Harmonics[i].Ithdt;
                    smooth.ElementData[i].LastIthdg = data.Harmonics[i].IThd;      //iThdg  : 전선ㄹ THd
                    smooth.ElementData[i].LastIthdgt = data.Harmonics[i].Ithdgt;    //iThdgt : 전선ㄹ THd Time
                    smooth.ElementData[i].LastIthdsg = data.Harmonics[i].IThd;     //iThsdg  : 전선ㄹ THd
                    smooth.ElementData[i].LastIthdsgt = data.Harmonics[i].Ithdsgt;  //iThdsgt : 전선ㄹ THd Time

                    for (int j = 0; j < data.Harmonics[i].I.Length; j++)
                    {
                        //마지막 구간 고조파 전류.
                        smooth.ElementData[i].LastI[j] = data.Harmonics[i].I[j];
                        smooth.ElementData[i].LastIt[j] = data.Harmonics[i].It[j];

                        //고조파 전류 그룹, 값은 0 ~ 40 th
                        smooth.ElementData[i].LastIg[j] = data.Harmonics[i].IHarmGroup[j];
                        smooth.ElementData[i].LastIgt[j] = data.Harmonics[i].IHarmGt[j];

                        //고조파 전류 SubGroup
                        smooth.ElementData[i].LastIsg[j] = data.Harmonics[i].IHarmSubGroup[j];
                        smooth.ElementData[i].LastIsgt[j] = data.Harmonics[i].IHarmSGt[j];

                        // 고조파 유효전력
                        smooth.ElementData[i].LastPk[j] = data.Harmonics[i].P[j];
                        smooth.ElementData[i].LastPkt[j] = data.Harmonics[i].Pt[j];
                    }

                    //ver1.1.1.0 20200325
                    //EMS 3sec Smooth
                    for (int j = 0; j < data.Harmonics[i].U.Length; j++)
                    {
                        // Left shift by one: with p up to 13 and p + 1 up to 14, a buffer [a0, a1,
                        // ..., a14] becomes [a1, ..., a14, NaN] once slot 14 is cleared below.
                        for (int p = 0; p < 14; p++)
                        {
                            smooth.ElementData[i].Ut3s[j][p] = smooth.ElementData[i].Ut3s[j][p + 1];
                            smooth.ElementData[i].Ugt3s[j][p] = smooth.ElementData[i].Ugt3s[j][p + 1];
                            smooth.ElementData[i].Usgt3s[j][p] = smooth.ElementData[i].Usgt3s[j][p + 1];
                        } //for p < 14
                        // Clearing the newest slot marks it as having no value yet rather than
                        // leaving a duplicate of the previous newest value.
                        smooth.ElementData[i].Ut3s[j][14] = double.NaN;
                        smooth.ElementData[i].Ugt3s[j][14] = double.NaN;
                        smooth.ElementData[i].Usgt3s[j][14] = double.NaN;
                    } //for j < 3상

                    //THD in 3sec Avg.
                    for (int p = 0; p < 14; p++)
                    {
                        // The THD buffers are per element, not per phase, so they are shifted once
                        // outside the phase loop.
                        smooth.ElementData[i].Uthdt3s[p] = smooth.ElementData[i].Uthdt3s[p + 1];
                        smooth.ElementData[i].Uthdgt3s[p] = smooth.ElementData[i].Uthdgt3s[p + 1];
                        smooth.ElementData[i].Uthdsgt3s[p] = smooth.ElementData[i].Uthdsgt3s[p + 1];
                    }
                    smooth.ElementData[i].Uthdt3s[14] = double.NaN;
                    smooth.ElementData[i].Uthdgt3s[14] = double.NaN;
                    smooth.ElementData[i].Uthdsgt3s[14] = double.NaN;
                }// if != null
            } //for i < element cnt

            //Inter대역 항목
            for (int i = 0; data.InterHarmonics != null && i < data.InterHarmonics.Length; i++)
            {
                // The loop condition stops at once when InterHarmonics itself is null, and this
                // check skips individual null entries, leaving their stored values and buffers
                // untouched.
                if (data.InterHarmonics[i] != null)
                {
                    //마지막 구간 Harm, SubHarm Group
                    for (int j = 0; j < data.Harmonics[i].U.Length; j++)
                    {
                        // The per-phase count comes from data.Harmonics[i].U, so the
                        // inter-harmonic group arrays must be at least as long as that base-band
                        // array.
                        smooth.ElementData[i].LastIig[j] = data.InterHarmonics[i].IIHarmGroup[j];
                        smooth.ElementData[i].LastIigt[j] = data.InterHarmonics[i].IIHarmGt[j];

                        smooth.ElementData[i].LastIisg[j] = data.InterHarmonics[i].IIHarmSubGroup[j];
                        smooth.ElementData[i].LastIisgt[j] = data.InterHarmonics[i].IIHarmSGt[j];
                    } //for j < 상

                    // Copies exactly inter5HzCnt bins, so I5 and I5t must hold at least that many
                    // values.
                    for (int j = 0; j < inter5HzCnt; j++)
                    {
                        smooth.ElementData[i].LastIi5[j] = data.InterHarmonics[i].I5[j];
                        smooth.ElementData[i].LastIi5t[j] = data.InterHarmonics[i].I5t[j];
                    }

                    //ver1.1.1.0 20200325
                    //EMS 3sec Smooth
                    for (int j = 0; j < data.Harmonics[i].U.Length; j++)
                    {
                        for (int p = 0; p < 14; p++)
                        {
                            // Same shift-left-and-clear pattern as the base-band buffers, applied
                            // to the inter-harmonic group and subgroup histories.
                            smooth.ElementData[i].Uigt3s[j][p] = smooth.ElementData[i].Uigt3s[j][p + 1];
                            smooth.ElementData[i].Uisgt3s[j][p] = smooth.ElementData[i].Uisgt3s[j][p + 1];
                        } //for p < 14
                        smooth.ElementData[i].Uigt3s[j][14] = double.NaN;
                        smooth.ElementData[i].Uisgt3s[j][14] = double.NaN;
                    } //for j < 3상

                    for (int j = 0; j < inter5HzCnt; j++)
                    {
                        for (int p = 0; p < 14; p++)
                        {
                            // One 15-slot history per 5 Hz bin; each is shifted independently and
                            // its newest slot is cleared to NaN.
                            smooth.ElementData[i].Ui5t[j][p] = smooth.ElementData[i].Ui5t[j][p + 1];
                        }
                        smooth.ElementData[i].Ui5t[j][14] = double.NaN;
                    }
                }  //  if != null
            } //for i < element cnt

            //sigma
            for (int i = 0; i < data.SigmaHarmonics.Length; i++)
            {
                //ver1.1.1.0 20200325
                //EMS 3sec Smooth
                for (int p = 0; p < 14; p++)
                {
                    // Only the array length of data.SigmaHarmonics is used here; no value from it
                    // is copied, so this step just ages the SigmaData unbalance and sequence
                    // histories by one slot.
                    smooth.SigmaData[i].Uunbt3s[p] = smooth.SigmaData[i].Uunbt3s[p + 1];
                    smooth.SigmaData[i].Upst3s[p] = smooth.SigmaData[i].Upst3s[p + 1];
                    smooth.SigmaData[i].Unst3s[p] = smooth.SigmaData[i].Unst3s[p + 1];
                    smooth.SigmaData[i].Uzst3s[p] = smooth.SigmaData[i].Uzst3s[p + 1];
                } //for p < 14
                smooth.SigmaData[i].Uunbt3s[14] = double.NaN;
                smooth.SigmaData[i].Upst3s[14] = double.NaN;
                smooth.SigmaData[i].Unst3s[14] = double.NaN;
                smooth.SigmaData[i].Uzst3s[14] = double.NaN;
            } //for sigma cnt
        } //method

        /// <summary>
        /// Does the same as SetSmoothData for the high-frequency result: it copies the current IHF
        /// values, their t values and the Ifnd and ITotal values into ElementData[i], then shifts
        /// the UHF histories and clears the newest slot. It writes to the same ElementData entries
        /// as SetSmoothData, indexed by position in HFHarmonics. Null entries keep their previous
        /// state.
        /// </summary>
        public static void SetHFSmoothData(HFAnalyzeData data)
        {
            for (int i = 0; i < data.HFHarmonics.Length; i++)
            {
                //Base대역 항목
                if (data.HFHarmonics[i] != null)
                {
                    // The length of IHF bounds the copy, so IHFt, LastIHF and LastIHFt must be at
                    // least as long.
                    for (int j = 0; j < data.HFHarmonics[i].IHF.Length; j++)
                    {
                        //고주파 전류
                        smooth.ElementData[i].LastIHF[j] = data.HFHarmonics[i].IHF[j];
                        smooth.ElementData[i].LastIHFt[j] = data.HFHarmonics[i].IHFt[j];
                    }

                    //고주파통합 전류 이정표
                    smooth.ElementData[i].LastIHFfnd = data.HFHarmonics[i].Ifnd;
                    // Each scalar is stored next to its t counterpart so both reflect the same
                    // interval.
                    smooth.ElementData[i].LastIHFfndt = data.HFHarmonics[i].Ifndt;
                    //고주파 전체 전류 이정표
                    smooth.ElementData[i].LastIHFtotal = data.HFHarmonics[i].ITotal;
                    smooth.ElementData[i].LastIHFtotalt = data.HFHarmonics[i].ITotalt;

                    //ver1.1.1.0 20200325
                    //EMS 3sec Smooth
                    for (int j = 0; j < data.HFHarmonics[i].UHF.Length; j++)
                    {
                        for (int p = 0; p < 14; p++)
                        {
                            // Per-phase high-frequency history, shifted left by one so that entry
                            // p takes the value that was at p + 1.
                            smooth.ElementData[i].UHFt3s[j][p] = smooth.ElementData[i].UHFt3s[j][p + 1];
                        } //for p < 14
                        smooth.ElementData[i].UHFt3s[j][14] = double.NaN;
                    } //for j < 3상

                    //ver1.1.1.0 20200326
                    for (int k = 0; k < 14; k++)   //14개값 담을 수 있어서 table[0]은 첫 값 보내고 나머지는 위치이동시키기
                    {
                        // Both buffers are shifted in the same loop, so they stay aligned slot for
                        // slot. Index 14 of each is then cleared to NaN.
                        smooth.ElementData[i].UHFfndt[k] = smooth.ElementData[i].UHFfndt[k + 1];
                        smooth.ElementData[i].UHFtotalt[k] = smooth.ElementData[i].UHFtotalt[k + 1];
                    }//for k < j

                    smooth.ElementData[i].UHFfndt[14] = double.NaN;
                    smooth.ElementData[i].UHFtotalt[14] = double.NaN;

                }// if != null
            } //for i < element cnt
        } //method
    } //class
} //namespace
