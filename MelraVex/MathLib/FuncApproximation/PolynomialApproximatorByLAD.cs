using System;

namespace MelraVex.MathLib.FuncApproximation
{
	/// <summary>Полиномиальный аппроксиматор с минимизацией по наименьшим отклонениям (робастный) [LAD]</summary>
	public class PolynomialApproximatorByLAD : PolynomialSegmentApproximator
	{
		public PolynomialApproximatorByLAD(int order, int segmentLength, 
			bool multipliedWindow = false) : base(order, segmentLength, multipliedWindow) { }

		/// <summary>подгон вектора под невязку с минимизацией по минимальному отклонению</summary>
		internal override float CalculateOptimalAlpha(float[] residual, float[] vector)
		{
			float[]
			coefs = new float[segmentLength],
			vector_abs = new float[segmentLength];

			var dispersion = 0f;
			for (int i = 0; i < segmentLength; i++)
			{
				var basis_i = vector[i]; // целевой базисный вектор
				coefs[i] = residual[i] / basis_i;
				basis_i = Math.Abs(basis_i);
				vector_abs[i] = basis_i;
				dispersion += basis_i;
			}

			// Sorting by ratio carries each weight along with its ratio.
			Array.Sort(coefs, vector_abs); // сортироваться будет по первому массиву, как по ключу, так что элементы взаимосвязи сохранятся
			var alpha = 0f;
			// середина допустимого интервала
			var halfIntervalOnProb = dispersion / 2f; // ищем взвешенную медиану распределения таких невязок

			dispersion = 0f;
			for (int i = 0; i < segmentLength; i++)
			{
				var basis_i = vector_abs[i]; // целевой базисный вектор
				dispersion += basis_i;
				// The first ratio whose cumulative weight reaches half the total is the weighted
				// median; e.g. weights 1,1,2 give total 4, half 2, reached at the second ratio.
				if (dispersion < halfIntervalOnProb)
					continue;

				alpha = coefs[i];
				break;
			}

			return alpha;
		}
	}
}
