using System;
using System.Collections.Generic;

namespace ECGSmartTrainer.Tests.Library
{
    /// <summary>
    /// A plain ECG made of Gaussian P, QRS and T waves in volts, one beat at each time given,
    /// P centred pBefore seconds before it and T peaking tAfter seconds after it, over a little
    /// seeded noise (a flat line reads as a lost electrode).
    /// </summary>
    public static class SyntheticEcg
    {
        public static float[] Make(IList<double> beatTimes, double samplingRate, double seconds, double pWave = 0.15, double pBefore = 0.16, double tAfter = 0.28)
        {
            var random = new Random(1);
            var signal = new float[(int)(seconds * samplingRate)];
            for (int i = 0; i < signal.Length; i++)
            {
                double t = i / samplingRate;
                double v = 0.02 * (random.NextDouble() - 0.5);
                foreach (var beat in beatTimes)
                {
                    double d = t - beat;
                    if (d < -0.4 || d > 0.6)
                        continue;
                    v += pWave * Wave(d + pBefore, 0.025)
                        - 0.1 * Wave(d + 0.025, 0.008)
                        + 1.2 * Wave(d, 0.01)
                        - 0.25 * Wave(d - 0.025, 0.008)
                        + 0.3 * Wave(d - tAfter, 0.04);
                }
                signal[i] = (float)(v * 0.001);
            }
            return signal;
        }

        public static List<double> Regular(double firstBeat, double rr, double seconds)
        {
            var beats = new List<double>();
            for (double t = firstBeat; t < seconds; t += rr)
                beats.Add(t);
            return beats;
        }

        private static double Wave(double d, double width)
        {
            return Math.Exp(-d * d / (2 * width * width));
        }
    }
}
