/*
 * Converts a double to a fraction by continued-fraction expansion, keeping the last convergent
 * whose denominator is at most one million; converts back to double by plain division.
 */
using System;

namespace MelraVex.MathLib.Common
{
    /// <summary>
    /// A fraction Numerator / Denominator, made from a double by continued fractions.
    /// </summary>
    public struct Rational
    {
        public long Numerator;
        public long Denominator;

        public Rational(long numerator, long denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public static explicit operator Rational(double value)
        {
            long h0 = 0, h1 = 1, k0 = 1, k1 = 0;
            double x = value;
            for (int i = 0; i < 32; i++)
            {
                long a = (long)Math.Floor(x);
                // Convergent recurrence, worked for 0.75: the terms 0, 1, 3 give 0/1, 1/1, 3/4.
                long h2 = a * h1 + h0, k2 = a * k1 + k0;
                if (k2 > 1000000)
                    break;
                h0 = h1; h1 = h2; k0 = k1; k1 = k2;
                double frac = x - a;
                // Stops on a near-exact match or a near-zero remainder, which also keeps the next
                // line from dividing by zero.
                if (Math.Abs(value - (double)h1 / k1) < 1e-12 || frac < 1e-12)
                    break;
                x = 1 / frac;
            }
            return new Rational(h1, k1);
        }

        public static implicit operator double(Rational value)
        {
            return (double)value.Numerator / value.Denominator;
        }
    }
}
