/*
 * Averaging helpers used by AvgDeltaItem: a window mean that ignores NaN and infinite entries, and
 * an exponential step that restarts on NaN.
 */
using System;
using MelviRix.Osci;


namespace MelviRix.Power.Math
{
	public static class AvgFunctions
	{
		public static double CalcAvg(double[] val)
		{
			double avg = 0;
			// A NaN newest entry makes the whole mean NaN, however many older values exist.
			if (!double.IsNaN(val[val.Length - 1]))
			{
				int cnt = 0;
				foreach (var v in val)
				{
					if (!double.IsNaN(v) && !double.IsInfinity(v))
					{
						++cnt;
						avg += v;
					}
				}
				if (cnt > 0)
				{
					avg /= cnt;
				}
				else
				{
					avg = double.NaN;
				}
			}
			else
			{
				avg = double.NaN;
			}

			return avg;
		}

		public static double CalcExp(double val, double last, int k)
		{
			double avg = double.NaN;
			if (!double.IsNaN(val))
			{
				if (double.IsNaN(last))
				{
					avg = val;
				}
				else
				{
					avg = last + (val - last) / k;
				}
			}

			return avg;
		}
	}
}
