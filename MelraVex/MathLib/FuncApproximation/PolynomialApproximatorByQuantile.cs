using System;

namespace MelraVex.MathLib.FuncApproximation
{
	/// <summary>Полиномиальный аппроксиматор с минимизацией по квантили (робастный)</summary>
	public class PolynomialApproximatorByQuantile : PolynomialSegmentApproximator
	{
		double quantile;
		public PolynomialApproximatorByQuantile(int order, int segmentLength, double quantile, 
			bool multipliedWindow = false) : base(order, segmentLength, multipliedWindow)
		{
			this.quantile = quantile; 
		}

		/// <summary>подгон вектора под невязку с минимизацией по квантили</summary>
		internal override float CalculateOptimalAlpha(float[] residual, float[] vector)
		{
			float[]
			coefs = new float[segmentLength],
			vector_abs = new float[segmentLength];

			var dispersion1 = 0f; var dispersion2 = 0f;
			for (int i = 0; i < segmentLength; i++)
			{
				var basis_i = vector[i]; // целевой базисный вектор
				var residual_i = residual[i];
				if (basis_i == 0)
					coefs[i] = residual_i >= 0f? float.MaxValue: float.MinValue;
				else
					coefs[i] = residual_i / basis_i;
				// Signed sum, unlike the absolute sum below; both enter the quantile threshold.
				dispersion2 += basis_i;
				basis_i = Math.Abs(basis_i);
				vector_abs[i] = basis_i;
				dispersion1 += basis_i;
			}

			Array.Sort(coefs, vector_abs); // сортироваться будет по первому массиву, как по ключу, так что элементы взаимосвязи сохранятся
			var alpha = 0f;
			// середина допустимого интервала (по квантили)
			var halfIntervalOnQuantile = ((2f * (float)quantile - 1f) * dispersion2 + dispersion1) / 2f; // ищем квантиль распределения таких невязок

			dispersion1 = 0f;
			for (int i = 0; i < segmentLength; i++)
			{
				var basis_i = vector_abs[i]; // целевой базисный вектор
				dispersion1 += basis_i;
				if (dispersion1 < halfIntervalOnQuantile)
					continue;

				alpha = coefs[i];
				break;
			}

			return alpha;
		}
	}
}
