/*
 * Watches measured voltage and current levels and moves each auto-ranged channel of an
 * oscilloscope device to a larger or smaller measuring range. Setup must run first. It stores the
 * device, its type, the element settings and a caller-owned list, and sizes the per-channel
 * pending-change counters. AutoRange is then called once per set of analysis results. For each
 * element group it divides the readings by the channel factor A and asks GetCorrectURange or
 * GetCorrectIRange for a proposed range. A proposal is applied only after the same one has come
 * back on eleven consecutive calls; the change is then written to the device channels and appended
 * to the list passed to Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Osci;
using MelviRix.Power.Base;

namespace MelviRix.Power.Math
{
    /// <summary>
    /// Auto Range Checker
    /// </summary>
    public class AutoRangeDataModel
    {
        #region 1. private params define
        /// <summary>
        /// Element settings; element i reads data.Powers[i] and uses device channels 2*i for
        /// voltage and 2*i+1 for current.
        /// </summary>
        private List<ProjectElementSetting> elements;
        /// <summary>
        /// set this to the connected one
        /// </summary>
        private OsciDevice dev;
        /// <summary>
        /// Pending range proposal per channel, indexed like dev.Channels; RangeType.Off means
        /// nothing is pending.
        /// </summary>
        private RangeType[] arrChangeRange;
        /// <summary>
        /// Number of consecutive AutoRange calls that returned the pending proposal at the same
        /// index; reset to 0 when a call proposes no change or when the change is applied.
        /// </summary>
        private int[] arrChangeRangeTimes;
        /// <summary>
        /// Selects the device-specific lowest and highest range in GetCorrectURange and
        /// GetCorrectIRange.
        /// </summary>
        private OsciDeviceType devType;
        /// <summary>
        /// Receives a copy of every channel whose range AutoRange changes. Setup replaces it with
        /// the caller's list, so the caller sees the entries, and nothing here ever clears them.
        /// </summary>
        private List<OsciChannel> NewRanges = new List<OsciChannel>();
        #endregion

        #region 2. public property getter and setter
        #endregion

        #region 3. constructor
        /// <summary>
        /// constructor
        /// </summary>
        public AutoRangeDataModel()
        {
        }
        #endregion

        #region 4. public method
        /// <summary>
        /// Must be called before AutoRange and again whenever the element list changes, because the
        /// counter arrays hold two slots per element, one for voltage and one for current. Calling
        /// it again clears every pending proposal.
        /// </summary>
        public void Setup(OsciDevice dev, OsciDeviceType devType, List<ProjectElementSetting> elements, List<OsciChannel> NewRanges)
        {
            this.dev = dev;
            this.devType = devType;
            this.elements = elements;
            arrChangeRange = new RangeType[2 * elements.Count];
            arrChangeRangeTimes = new int[2 * elements.Count];
            for (int i = 0; i < 2 * elements.Count; i++)
            {
                arrChangeRange[i] = RangeType.Off;
                arrChangeRangeTimes[i] = 0;
            }
            this.NewRanges = NewRanges;
        }

        /// <summary>
        /// Auto Ranges
        /// </summary>
        public void AutoRange(AnalyzeData data)
        {
            // i moves through the element list in steps of sub. The elements of one wiring group
            // are evaluated and switched together, and the loop never visits the later members of
            // a group on their own.
            int i = 0;
            int sub = 1;

            while (i < elements.Count)
            {
                // Wiring codes 1 and 2 join two consecutive elements into one group, codes 3 and 4
                // join three, and any other code is a single element. For example, with wiring 3
                // at i = 0, elements 0, 1 and 2 are handled in this pass and the next pass starts
                // at i = 3. Elements i to i+sub-1 must have entries in data.Powers and
                // dev.Channels.
                if (elements[i].Wiring == 1 || elements[i].Wiring == 2)
                {
                    sub = 2;
                }
                else if (elements[i].Wiring == 4 || elements[i].Wiring == 3)
                {
                    sub = 3;
                }
                else
                {
                    sub = 1;
                }

                #region U AutoRanging Section
                // Only elements whose URange equals 0 are auto-ranged; any other value leaves
                // their voltage channels untouched.
                if (elements[i].URange == 0)
                {
                    List<double> rmsList = new List<double>();
                    List<double> peakList = new List<double>();

                    // Each element's RMS and peak voltage is divided by its own channel's A before
                    // comparison, so the decision rests on the largest such value in the group.
                    for (int k = 0; k < sub; k++)
                    {
                        rmsList.Add(data.Powers[i + k].p.Urms / dev.Channels[2 * (i + k)].A);
                        peakList.Add(data.Powers[i + k].p.Upk / dev.Channels[2 * (i + k)].A);
                    }

                    RangeType newRange = dev.Channels[2 * i].Range;
                    // Only the group's first channel is asked for a proposal, and the pending
                    // count lives in its slot 2*i; the other channels of the group follow when the
                    // change is applied.
                    if (GetCorrectURange(dev.Channels[2 * i].Range, rmsList, peakList, out newRange))
                    {
                        // A repeated proposal raises the count, and a different proposal restarts
                        // it at 1. The count must exceed 10, so a range is applied on the eleventh
                        // consecutive identical proposal.
                        if (newRange == arrChangeRange[2 * i])
                        {
                            arrChangeRangeTimes[2 * i]++;
                            if (arrChangeRangeTimes[2 * i] > 10)
                            {
                                for (int k = 0; k < sub; k++)
                                {
                                    // Each channel in the group gets the new range on the device
                                    // and as a new OsciChannel copy in NewRanges, with its other
                                    // settings carried over, and its pending state is cleared.
                                    int channelIndex = 2 * (i + k);
                                    OsciChannel newCh = new OsciChannel()
                                    {
                                        ChNo = dev.Channels[channelIndex].ChNo,
                                        SubChNo = dev.Channels[channelIndex].SubChNo,
                                        Range = newRange,
                                        ABModeOn = dev.Channels[channelIndex].ABModeOn,
                                        A = dev.Channels[channelIndex].A
                                    };
                                    NewRanges.Add(newCh);
                                    dev.Channels[channelIndex].Range = newRange;
                                    arrChangeRangeTimes[channelIndex] = 0;
                                    arrChangeRange[channelIndex] = RangeType.Off;
                                }
                            }
                        }
                        else
                        {
                            arrChangeRange[2 * i] = newRange;
                            arrChangeRangeTimes[2 * i] = 1;
                        }

                    }
                    else
                    {
                        // No change is proposed, so any pending proposal is dropped and the count
                        // restarts from zero.
                        arrChangeRangeTimes[2 * i] = 0;
                        arrChangeRange[2 * i] = RangeType.Off;
                    }
                }
                #endregion

                #region I AutoRanging Section
                // Current channels follow the same scheme at the odd index 2*i+1, using IRange,
                // Irms, Ipk and GetCorrectIRange.
                if (elements[i].IRange == 0)
                {
                    List<double> rmsList = new List<double>();
                    List<double> peakList = new List<double>();

                    for (int k = 0; k < sub; k++)
                    {
                        rmsList.Add(data.Powers[i + k].p.Irms / dev.Channels[2 * (i + k) + 1].A);
                        peakList.Add(data.Powers[i + k].p.Ipk / dev.Channels[2 * (i + k) + 1].A);
                    }

                    RangeType newRange = dev.Channels[2 * i + 1].Range;
                    if (GetCorrectIRange(dev.Channels[2 * i + 1].Range, rmsList, peakList, out newRange))
                    {
                        if (newRange == arrChangeRange[2 * i + 1])
                        {
                            arrChangeRangeTimes[2 * i + 1]++;
                            if (arrChangeRangeTimes[2 * i + 1] > 10)
                            {
                                for (int k = 0; k < sub; k++)
                                {
                                    int channelIndex = 2 * (i + k) + 1;
                                    OsciChannel newCh = new OsciChannel()
                                    {
                                        ChNo = dev.Channels[channelIndex].ChNo,
                                        SubChNo = dev.Channels[channelIndex].SubChNo,
                                        Range = newRange,
                                        ABModeOn = dev.Channels[channelIndex].ABModeOn,
                                        A = dev.Channels[channelIndex].A
                                    };
                                    NewRanges.Add(newCh);
                                    dev.Channels[channelIndex].Range = newRange;
                                    arrChangeRangeTimes[channelIndex] = 0;
                                    arrChangeRange[channelIndex] = RangeType.Off;
                                }
                            }
                        }
                        else
                        {
                            arrChangeRange[2 * i + 1] = newRange;
                            arrChangeRangeTimes[2 * i + 1] = 1;
                        }
                    }
                    else
                    {
                        arrChangeRangeTimes[2 * i + 1] = 0;
                        arrChangeRange[2 * i + 1] = RangeType.Off;
                    }
                }
                #endregion

                i += sub;
            }
        }

        /// <summary>
        /// Get the recommended range for Voltage
        /// </summary>
        private bool GetCorrectURange(RangeType oldRange, List<double> rmsList, List<double> peakList, out RangeType newRange)
        {
            // Full scale is the enum's integer value divided by 1000, and the RMS limit is 60
            // percent of it. For example, an integer value of 10000 gives rangeVal 10 and
            // maxRmsRange 6.
            double rangeVal = (int)oldRange / 1000.0;
            double maxRmsRange = rangeVal * 0.6;
            bool change = false;
            double maxVal = 0;
            double maxPkVal = 0;
            // Takes the largest value of each list. The first entry is always taken because the
            // maximum starts at 0, and an empty list leaves the maximum at 0.
            for (int i = 0; i < rmsList.Count; i++)
            {
                if (maxVal == 0 || maxVal < rmsList[i])
                {
                    maxVal = rmsList[i];
                }
            }
            for (int i = 0; i < peakList.Count; i++)
            {
                if (maxPkVal == 0 || maxPkVal < peakList[i])
                {
                    maxPkVal = peakList[i];
                }
            }
            // Enum.GetValues returns RangeType values sorted by their underlying value, so index
            // order is range order, and index 0 is never a candidate. The loop finds the index of
            // oldRange (1 if it is absent) and, for PA2200 and PA4000DSP, the indices of that
            // device's smallest and largest voltage range. Other device types keep 2 and the last
            // index.
            Array arrVal = Enum.GetValues(typeof(RangeType));
            int oldIndex = 1;
            int rangeMaxIndex = arrVal.Length - 1;
            int rangeMinIndex = 2;
            for(int i = 1; i < arrVal.Length; i++)
            {
                if(oldRange == (RangeType)arrVal.GetValue(i))
                {
                    oldIndex = i;
                }
                if (devType == OsciDeviceType.PA2200)
                {
                    if ((RangeType)arrVal.GetValue(i) == RangeType.R100)
                    {
                        rangeMinIndex = i;
                    }
                    else if ((RangeType)arrVal.GetValue(i) == RangeType.R500000)
                    {
                        rangeMaxIndex = i;
                    }
                }
                else if (devType == OsciDeviceType.PA4000DSP)
                {
                    if ((RangeType)arrVal.GetValue(i) == RangeType.R200)
                    {
                        rangeMinIndex = i;
                    }
                    else if ((RangeType)arrVal.GetValue(i) == RangeType.R2000000)
                    {
                        rangeMaxIndex = i;
                    }
                }
            }
            // Default result for the down-range branch when no range in its loop matches.
            newRange = (RangeType)arrVal.GetValue(rangeMinIndex);
            // Up-ranging is triggered when RMS is above 60 percent or peak is above full scale;
            // with rangeVal 10, an RMS of 7 triggers it. The loop picks the first larger range
            // whose full scale exceeds the peak and whose 60 percent exceeds the RMS, or else the
            // device maximum. Device types other than PA2200 and PA4000DSP never up-range here.
            if (maxVal > maxRmsRange || maxPkVal > rangeVal)
            {
                if ((devType == OsciDeviceType.PA4000DSP && oldRange != RangeType.R2000000)
                    || (devType == OsciDeviceType.PA2200 && oldRange != RangeType.R500000))
                {
                    change = true;
                    newRange = (RangeType)arrVal.GetValue(rangeMaxIndex);
                    for (int i = oldIndex + 1; i <= rangeMaxIndex; i++)
                    {
                        if (maxPkVal < (int)arrVal.GetValue(i) / 1000.0 && maxVal < 0.6 * (int)arrVal.GetValue(i) / 1000.0)
                        {
                            newRange = (RangeType)arrVal.GetValue(i);
                            break;
                        }
                    }
                }
            }
            else if (maxVal < maxRmsRange / 3.0 && maxPkVal < (int)arrVal.GetValue(oldIndex - 1) / 1000.0 * 0.9)
            {
                // Down-ranging needs RMS below a third of 60 percent, which is 20 percent of full
                // scale, and peak below 90 percent of the next lower range; with rangeVal 10, RMS
                // must be under 2. Going down from the next lower range, the loop keeps the first
                // range i whose 20 percent the RMS exceeds, or whose lower neighbour's 90 percent
                // the peak exceeds. If none matches, the device minimum is used.
                if ((devType == OsciDeviceType.PA4000DSP && oldRange != RangeType.R200)
                    || (devType == OsciDeviceType.PA2200 && oldRange != RangeType.R100))
                {
                    change = true;
                    for (int i = oldIndex - 1; i >= rangeMinIndex; i--)
                    {
                        if (maxVal > 0.6 * (int)arrVal.GetValue(i) / 3000.0
                            || maxPkVal > 0.9 * (int)arrVal.GetValue(i - 1) / 1000.0)
                        {
                            newRange = (RangeType)arrVal.GetValue(i);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Between the two thresholds the range is kept and false is returned.
                newRange = oldRange;
            }

            // AutoRange reads newRange only when this is true.
            return change;
        }

        /// <summary>
        /// Get the recommended range for Current
        /// </summary>
        private bool GetCorrectIRange(RangeType oldRange, List<double> rmsList, List<double> peakList, out RangeType newRange)
        {
            // Same scheme as GetCorrectURange, except that RMS may use half of full scale instead
            // of 60 percent and newRange starts as the old range. For example, an integer value of
            // 2000 gives rangeVal 2 and maxRmsRange 1.
            double rangeVal = (int)oldRange / 1000.0;
            double maxRmsRange = rangeVal / 2.0;
            newRange = oldRange;
            bool change = false;
            double maxVal = 0;
            double maxPkVal = 0;
            for (int i = 0; i < rmsList.Count; i++)
            {
                if (maxVal == 0 || maxVal < rmsList[i])
                {
                    maxVal = rmsList[i];
                }
            }
            for (int i = 0; i < peakList.Count; i++)
            {
                if (maxPkVal == 0 || maxPkVal < peakList[i])
                {
                    maxPkVal = peakList[i];
                }
            }
            // For both known device types the highest current range is R200000; the lowest is R100
            // on PA2200 and R200 on PA4000DSP.
            Array arrVal = Enum.GetValues(typeof(RangeType));
            int oldIndex = 1;
            int rangeMaxIndex = arrVal.Length - 1;
            int rangeMinIndex = 2;
            for (int i = 1; i < arrVal.Length; i++)
            {
                if (oldRange == (RangeType)arrVal.GetValue(i))
                {
                    oldIndex = i;
                }
                if (devType == OsciDeviceType.PA2200)
                {
                    if ((RangeType)arrVal.GetValue(i) == RangeType.R100)
                    {
                        rangeMinIndex = i;
                    }
                    else if ((RangeType)arrVal.GetValue(i) == RangeType.R200000)
                    {
                        rangeMaxIndex = i;
                    }
                }
                else if (devType == OsciDeviceType.PA4000DSP)
                {
                    if ((RangeType)arrVal.GetValue(i) == RangeType.R200)
                    {
                        rangeMinIndex = i;
                    }
                    else if ((RangeType)arrVal.GetValue(i) == RangeType.R200000)
                    {
                        rangeMaxIndex = i;
                    }
                }
            }
            // Up-ranging is blocked only at R200000, for every device type. Otherwise the first
            // larger range whose full scale exceeds the peak and whose half exceeds the RMS is
            // chosen, or else rangeMaxIndex.
            if (maxVal > maxRmsRange || maxPkVal > rangeVal)
            {
                if (oldRange != RangeType.R200000)
                {
                    change = true;
                    newRange = (RangeType)arrVal.GetValue(rangeMaxIndex);
                    for (int i = oldIndex + 1; i <= rangeMaxIndex; i++)
                    {
                        if (maxPkVal < (int)arrVal.GetValue(i) / 1000.0 && maxVal < 0.5 * (int)arrVal.GetValue(i) / 1000.0)
                        {
                            newRange = (RangeType)arrVal.GetValue(i);
                            break;
                        }
                    }
                }
            }
            else if (maxVal < maxRmsRange / 3.0 && maxPkVal < (int)arrVal.GetValue(oldIndex - 1) / 1000.0 * 0.9)
            {
                // Down-ranging needs RMS below one sixth of full scale (a third of the half) and
                // peak below 90 percent of the next lower range. Going down, the loop keeps the
                // first range whose sixth the RMS exceeds, or whose lower neighbour's 90 percent
                // the peak exceeds, or else the device minimum.
                if ((devType == OsciDeviceType.PA4000DSP && oldRange != RangeType.R200)
                    || (devType == OsciDeviceType.PA2200 && oldRange != RangeType.R100))
                {
                    change = true;
                    newRange = (RangeType)arrVal.GetValue(rangeMinIndex);
                    for (int i = oldIndex - 1; i >= rangeMinIndex; i--)
                    {
                        if (maxVal > (int)arrVal.GetValue(i) / 6000.0
                            || maxPkVal > 0.9 * (int)arrVal.GetValue(i - 1) / 1000.0)
                        {
                            newRange = (RangeType)arrVal.GetValue(i);
                            break;
                        }
                    }
                }
            }

            // If neither branch changes anything, newRange still equals oldRange.
            return change;
        }
        #endregion

        #region 5. event
        #endregion
    }
}
