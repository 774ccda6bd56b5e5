/*
 * Sets up piecewise quantile fitting: segments of 2*step samples, with a raised-cosine window of
 * that length.
 */
using System;

namespace MelraVex.MathLib.FuncApproximation
{
	public class PiecewisePolynomialApproximatorByQuantile
	{
		int
		step, segmentLength;
		PolynomialSegmentApproximator approximator;
		float[] window;

		private float[] createCosWindow(int step)
		{
			float[] window = new float[2 * step];
			// The window rises from 0 at i=0 to 1 at i=step; step=2 gives 0, 0.5, 1, 0.5.
			var alpha = Math.PI / step;
			for (int i = 0; i < 2 * step; i++)
				window[i] = 0.5f * (float)(1 - Math.Cos(alpha * i));
			return window;
		}

		public PiecewisePolynomialApproximatorByQuantile(int order, int step, double quantile)
		{
			this.step = step;
			segmentLength = 2 * step;

			approximator = new PolynomialApproximatorByQuantile(order, segmentLength, quantile, false);
			window = createCosWindow(step);
		}
	}
}
