/*
 * Standalone numeric helpers: an RMS over non-NaN samples, a one-step smoothing filter and a
 * filter phase lag expressed in samples.
 */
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
			// If every sample is NaN or the array is empty, cnt is 0 and the result is NaN.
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
					// Weights the new value by 1/A and the last result by B/A; since A - B = 1 the
					// weights sum to 1, so v = 8.012 with lr = 0 gives 1.
					r = (v + lr * B) / A;
				}
			}
		}

		/// <summary>
		/// 5 阶 Butterworth 低通 (截止频率 cutoff) 在 freq 处的相位滞后, 以采样点数表示。无滤波 (cutoff 0) 时为 0。
		/// </summary>
		public static int PhiBack5(int sampleRate, double freq, double cutoff)
		{
			if (cutoff <= 0 || freq <= 0)
			{
				return 0;
			}

			double lag = 0;
			for (int k = 1; k <= 5; k++)
			{
				double pole = System.Math.PI * (2 * k + 4) / 10.0;
				lag += System.Math.Atan2(freq / cutoff - System.Math.Sin(pole), -System.Math.Cos(pole));
			}

			// The summed phase in radians is converted to cycles, then to samples per cycle at
			// freq, then rounded.
			return (int)System.Math.Round(lag / (2 * System.Math.PI) * sampleRate / freq);
		}
	}
}
