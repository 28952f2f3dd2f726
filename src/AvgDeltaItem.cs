/*
 * Keeps running averages of the per-phase delta values carried by a DeltaItem, one history array
 * per quantity. Setup picks which arrays exist from the wiring type and fills them with NaN, which
 * marks an empty slot. After that, each incoming DeltaItem goes through either CalcExpAvg, which
 * keeps only slot 0 as the previous result, or CalcLinAvg, which uses InitLineAvg to slide a
 * window of avgLength values. Both averaging methods write the averaged values back into the
 * DeltaItem they are given, replacing its raw values.
 */
using System;
using MelviRix.Osci;
using MelviRix.Power.Base;


namespace MelviRix.Power.Math
{
    public class AvgDeltaItem
    {
        private AverageTypes avgType;
        /// <summary>
        /// Divisor k passed to AvgFunctions.CalcExp; with the default 2, each new value moves the
        /// exponential average halfway from its previous result toward the new value.
        /// </summary>
        private int avgConstant;
        /// <summary>
        /// Length of every history array and of the sliding window; CalcLinAvg writes index
        /// avgLength - 1, so Setup with a length of at least 1 must come before either averaging
        /// method.
        /// </summary>
        private int avgLength;

        /// <summary>
        /// Chooses which arrays Setup allocates and which branch each averaging method takes; for
        /// any wiring type other than the three handled, the averaging methods change nothing.
        /// </summary>
        public WiringType DeltaType { get; set; }

        /// <summary>
        /// Each Delta* array holds the history of the same-named field of DeltaItem; a NaN entry
        /// means no value has arrived for that slot yet.
        /// </summary>
        public double[] DeltaUarms { get; set; }

        public double[] DeltaUamn { get; set; }

        public double[] DeltaUbrms { get; set; }

        public double[] DeltaUbmn { get; set; }

        public double[] DeltaUcrms { get; set; }

        public double[] DeltaUcmn { get; set; }

        public double[] DeltaIcrms { get; set; }

        public double[] DeltaIcmn { get; set; }

        public double[] DeltaUabrms { get; set; }

        public double[] DeltaUabmn { get; set; }

        public double[] DeltaUbcrms { get; set; }

        public double[] DeltaUbcmn { get; set; }

        public double[] DeltaUcarms { get; set; }

        public double[] DeltaUcamn { get; set; }

        public AvgDeltaItem()
        {
            avgType = AverageTypes.AVERAGE_NONE;
            avgConstant = 2;
            avgLength = 0;
        }

        /// <summary>
        /// Replaces the averaging settings and allocates fresh arrays for the given wiring type,
        /// which discards any earlier history. Arrays that belong to other wiring types are not
        /// touched, so they stay null on a new instance or keep whatever an earlier Setup left. The
        /// Uab arrays are shared by the PH1W3Wire and PH3W3Wire branches.
        /// </summary>
        public void Setup(
            WiringType wiringType,
            AverageTypes avgType,
            int avgConstant,
            int avgLength
        )
        {
            this.avgType = avgType;
            this.avgConstant = avgConstant;
            this.avgLength = avgLength;

            this.DeltaType = wiringType;
            if (wiringType == WiringType.PH3W4Wire)
            {
                this.DeltaUarms = new double[avgLength];
                this.DeltaUamn = new double[avgLength];
                this.DeltaUbrms = new double[avgLength];
                this.DeltaUbmn = new double[avgLength];
                this.DeltaUcrms = new double[avgLength];
                this.DeltaUcmn = new double[avgLength];
                // The NaN fill makes every slot read as empty: CalcExp starts from the first real
                // value, and CalcAvg skips unfilled slots while the window is still filling.
                for (int i = 0; i < avgLength; ++i)
                {
                    this.DeltaUarms[i] = double.NaN;
                    this.DeltaUamn[i] = double.NaN;
                    this.DeltaUbrms[i] = double.NaN;
                    this.DeltaUbmn[i] = double.NaN;
                    this.DeltaUcrms[i] = double.NaN;
                    this.DeltaUcmn[i] = double.NaN;
                }
            }
            else if (wiringType == WiringType.PH1W3Wire)
            {
                this.DeltaIcrms = new double[avgLength];
                this.DeltaIcmn = new double[avgLength];
                this.DeltaUabrms = new double[avgLength];
                this.DeltaUabmn = new double[avgLength];

                for (int i = 0; i < avgLength; ++i)
                {
                    this.DeltaIcrms[i] = double.NaN;
                    this.DeltaIcmn[i] = double.NaN;
                    this.DeltaUabrms[i] = double.NaN;
                    this.DeltaUabmn[i] = double.NaN;
                }
            }
            else if (wiringType == WiringType.PH3W3Wire)
            {
                this.DeltaUabrms = new double[avgLength];
                this.DeltaUabmn = new double[avgLength];
                this.DeltaUbcrms = new double[avgLength];
                this.DeltaUbcmn = new double[avgLength];
                this.DeltaUcarms = new double[avgLength];
                this.DeltaUcamn = new double[avgLength];

                for (int i = 0; i < avgLength; ++i)
                {
                    this.DeltaUabrms[i] = double.NaN;
                    this.DeltaUabmn[i] = double.NaN;
                    this.DeltaUbcrms[i] = double.NaN;
                    this.DeltaUbcmn[i] = double.NaN;
                    this.DeltaUcarms[i] = double.NaN;
                    this.DeltaUcamn[i] = double.NaN;
                }
            }
        }


        /// <summary>
        /// Smooths each of d's values in place with AvgFunctions.CalcExp, using slot 0 as the
        /// previous result and avgConstant as k. Example with k = 2: slot 0 = 10 and an incoming 14
        /// give 12, which is written back to d and stored in slot 0. A NaN input yields NaN and
        /// also sets slot 0 to NaN, so the next valid input restarts the average at its own value.
        /// </summary>
        public void CalcExpAvg(DeltaItem d)
        {
            if (this.DeltaType == WiringType.PH3W4Wire)
            {
                d.DeltaUarms = AvgFunctions.CalcExp(d.DeltaUarms, this.DeltaUarms[0], this.avgConstant);
                d.DeltaUamn = AvgFunctions.CalcExp(d.DeltaUamn, this.DeltaUamn[0], this.avgConstant);
                d.DeltaUbrms = AvgFunctions.CalcExp(d.DeltaUbrms, this.DeltaUbrms[0], this.avgConstant);
                d.DeltaUbmn = AvgFunctions.CalcExp(d.DeltaUbmn, this.DeltaUbmn[0], this.avgConstant);
                d.DeltaUcrms = AvgFunctions.CalcExp(d.DeltaUcrms, this.DeltaUcrms[0], this.avgConstant);
                d.DeltaUcmn = AvgFunctions.CalcExp(d.DeltaUcmn, this.DeltaUcmn[0], this.avgConstant);

                // Storing after the calculation makes this call's output the seed for the next
                // call; slots beyond 0 are not used on this path.
                this.DeltaUarms[0] = d.DeltaUarms;
                this.DeltaUamn[0] = d.DeltaUamn;
                this.DeltaUbrms[0] = d.DeltaUbrms;
                this.DeltaUbmn[0] = d.DeltaUbmn;
                this.DeltaUcrms[0] = d.DeltaUcrms;
                this.DeltaUcmn[0] = d.DeltaUcmn;
            }
            else if (this.DeltaType == WiringType.PH1W3Wire)
            {
                d.DeltaUabrms = AvgFunctions.CalcExp(d.DeltaUabrms, this.DeltaUabrms[0], this.avgConstant);
                d.DeltaUabmn = AvgFunctions.CalcExp(d.DeltaUabmn, this.DeltaUabmn[0], this.avgConstant);
                d.DeltaIcrms = AvgFunctions.CalcExp(d.DeltaIcrms, this.DeltaIcrms[0], this.avgConstant);
                d.DeltaIcmn = AvgFunctions.CalcExp(d.DeltaIcmn, this.DeltaIcmn[0], this.avgConstant);

                this.DeltaUabrms[0] = d.DeltaUabrms;
                this.DeltaUabmn[0] = d.DeltaUabmn;
                this.DeltaIcrms[0] = d.DeltaIcrms;
                this.DeltaIcmn[0] = d.DeltaIcmn;
            }
            else if (this.DeltaType == WiringType.PH3W3Wire)
            {
                d.DeltaUabrms = AvgFunctions.CalcExp(d.DeltaUabrms, this.DeltaUabrms[0], this.avgConstant);
                d.DeltaUabmn = AvgFunctions.CalcExp(d.DeltaUabmn, this.DeltaUabmn[0], this.avgConstant);
                d.DeltaUbcrms = AvgFunctions.CalcExp(d.DeltaUbcrms, this.DeltaUbcrms[0], this.avgConstant);
                d.DeltaUbcmn = AvgFunctions.CalcExp(d.DeltaUbcmn, this.DeltaUbcmn[0], this.avgConstant);
                d.DeltaUcarms = AvgFunctions.CalcExp(d.DeltaUcarms, this.DeltaUcarms[0], this.avgConstant);
                d.DeltaUcamn = AvgFunctions.CalcExp(d.DeltaUcamn, this.DeltaUcamn[0], this.avgConstant);

                this.DeltaUabrms[0] = d.DeltaUabrms;
                this.DeltaUabmn[0] = d.DeltaUabmn;
                this.DeltaUbcrms[0] = d.DeltaUbcrms;
                this.DeltaUbcmn[0] = d.DeltaUbcmn;
                this.DeltaUcarms[0] = d.DeltaUcarms;
                this.DeltaUcamn[0] = d.DeltaUcamn;
            }
        }


        /// <summary>
        /// Computes a sliding-window mean: InitLineAvg drops the oldest entry, d's new values go
        /// into the last slot, and each field of d is replaced by the mean of its window. Example
        /// with avgLength 3: after Setup the window is [NaN, NaN, NaN]; input 5 gives [NaN, NaN, 5]
        /// and 5; input 7 gives [NaN, 5, 7] and 6; input 9 gives [5, 7, 9] and 7.
        /// </summary>
        public void CalcLinAvg(DeltaItem d)
        {
            // Shifting first frees the last slot for the new value; shifting afterwards would copy
            // the newest value into the previous slot and count it twice in later means.
            this.InitLineAvg();

            if (this.DeltaType == WiringType.PH3W4Wire)
            {
                this.DeltaUarms[this.avgLength - 1] = d.DeltaUarms;
                this.DeltaUamn[this.avgLength - 1] = d.DeltaUamn;
                this.DeltaUbrms[this.avgLength - 1] = d.DeltaUbrms;
                this.DeltaUbmn[this.avgLength - 1] = d.DeltaUbmn;
                this.DeltaUcrms[this.avgLength - 1] = d.DeltaUcrms;
                this.DeltaUcmn[this.avgLength - 1] = d.DeltaUcmn;

                // CalcAvg returns NaN when the newest slot is NaN, so one missing input gives a
                // NaN result for that call, while the older values stay in the window and count
                // again on later calls.
                d.DeltaUarms = AvgFunctions.CalcAvg(this.DeltaUarms);
                d.DeltaUamn = AvgFunctions.CalcAvg(this.DeltaUamn);
                d.DeltaUbrms = AvgFunctions.CalcAvg(this.DeltaUbrms);
                d.DeltaUbmn = AvgFunctions.CalcAvg(this.DeltaUbmn);
                d.DeltaUcrms = AvgFunctions.CalcAvg(this.DeltaUcrms);
                d.DeltaUcmn = AvgFunctions.CalcAvg(this.DeltaUcmn);
            }
            else if (this.DeltaType == WiringType.PH1W3Wire)
            {
                this.DeltaUabrms[this.avgLength - 1] = d.DeltaUabrms;
                this.DeltaUabmn[this.avgLength - 1] = d.DeltaUabmn;
                this.DeltaIcrms[this.avgLength - 1] = d.DeltaIcrms;
                this.DeltaIcmn[this.avgLength - 1] = d.DeltaIcmn;

                d.DeltaUabrms = AvgFunctions.CalcAvg(this.DeltaUabrms);
                d.DeltaUabmn = AvgFunctions.CalcAvg(this.DeltaUabmn);
                d.DeltaIcrms = AvgFunctions.CalcAvg(this.DeltaIcrms);
                d.DeltaIcmn = AvgFunctions.CalcAvg(this.DeltaIcmn);
            }
            else if (this.DeltaType == WiringType.PH3W3Wire)
            {
                this.DeltaUabrms[this.avgLength - 1] = d.DeltaUabrms;
                this.DeltaUabmn[this.avgLength - 1] = d.DeltaUabmn;
                this.DeltaUbcrms[this.avgLength - 1] = d.DeltaUbcrms;
                this.DeltaUbcmn[this.avgLength - 1] = d.DeltaUbcmn;
                this.DeltaUcarms[this.avgLength - 1] = d.DeltaUcarms;
                this.DeltaUcamn[this.avgLength - 1] = d.DeltaUcamn;

                d.DeltaUabrms = AvgFunctions.CalcAvg(this.DeltaUabrms);
                d.DeltaUabmn = AvgFunctions.CalcAvg(this.DeltaUabmn);
                d.DeltaUbcrms = AvgFunctions.CalcAvg(this.DeltaUbcrms);
                d.DeltaUbcmn = AvgFunctions.CalcAvg(this.DeltaUbcmn);
                d.DeltaUcarms = AvgFunctions.CalcAvg(this.DeltaUcarms);
                d.DeltaUcamn = AvgFunctions.CalcAvg(this.DeltaUcamn);
            }
        }


        /// <summary>
        /// Moves every entry one slot toward index 0, discarding index 0; the last slot keeps its
        /// old value, so that value appears twice until CalcLinAvg overwrites it. With avgLength 0
        /// or 1 the loop does nothing, and calling this outside CalcLinAvg shifts the window an
        /// extra step.
        /// </summary>
        public void InitLineAvg()
        {
            if (this.DeltaType == WiringType.PH3W4Wire)
            {
                for (int i = 0; i < this.avgLength - 1; ++i)
                {
                    this.DeltaUarms[i] = this.DeltaUarms[i + 1];
                    this.DeltaUamn[i] = this.DeltaUamn[i + 1];
                    this.DeltaUbrms[i] = this.DeltaUbrms[i + 1];
                    this.DeltaUbmn[i] = this.DeltaUbmn[i + 1];
                    this.DeltaUcrms[i] = this.DeltaUcrms[i + 1];
                    this.DeltaUcmn[i] = this.DeltaUcmn[i + 1];
                }
            }
            else if (this.DeltaType == WiringType.PH1W3Wire)
            {
                for (int i = 0; i < this.avgLength - 1; ++i)
                {
                    this.DeltaIcrms[i] = this.DeltaIcrms[i + 1];
                    this.DeltaIcmn[i] = this.DeltaIcmn[i + 1];
                    this.DeltaUabrms[i] = this.DeltaUabrms[i + 1];
                    this.DeltaUabmn[i] = this.DeltaUabmn[i + 1];
                }
            }
            else if (this.DeltaType == WiringType.PH3W3Wire)
            {
                for (int i = 0; i < this.avgLength - 1; ++i)
                {
                    this.DeltaUabrms[i] = this.DeltaUabrms[i + 1];
                    this.DeltaUabmn[i] = this.DeltaUabmn[i + 1];
                    this.DeltaUbcrms[i] = this.DeltaUbcrms[i + 1];
                    this.DeltaUbcmn[i] = this.DeltaUbcmn[i + 1];
                    this.DeltaUcarms[i] = this.DeltaUcarms[i + 1];
                    this.DeltaUcamn[i] = this.DeltaUcamn[i + 1];
                }
            }
        }
    }
}
