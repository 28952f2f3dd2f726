using MelviRix.Data.Core;
using MelviRix.Osci;
using MelviRix.Power.Base;
using System;

namespace MelviRix.Power.Math
{
	public static class CommonFunc
	{
		private const double A = 8.012d;
		private const double B = 7.012d;

		public static double Get3sRMS(double[] values)
		{
			double sum = 0;
			int cnt = 0;
			foreach (var val in values)
			{
				if (!double.IsNaN(val))
				{
					sum += val * val;
					++cnt;
				}
			}
			sum /= cnt;
			sum = System.Math.Sqrt(sum);

			return sum;
		}

		public static void Smooth(double v,
			double lv,
			double lr,
			out double r)
		{
			r = double.NaN;

			if (!double.IsNaN(v))
			{
				if (double.IsNaN(lr))
				{
					r = v;
				}
				else
				{
					r = (v + lr * B) / A;
				}
			}
		}
	}
}
