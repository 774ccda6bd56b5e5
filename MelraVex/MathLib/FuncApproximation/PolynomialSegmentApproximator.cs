using System;
using MelraVex.MathLib.MatrixAlgebra;

namespace MelraVex.MathLib.FuncApproximation
{
	/// <summary>
	/// Базовый класс аппроксиматора
	/// </summary>
	public abstract class PolynomialSegmentApproximator
	{
		#region General

		internal int order;
		/// <summary>
		/// Rows are orthonormalized over the segment, so a coefficient for one row leaves the fit
		/// along the others undisturbed.
		/// </summary>
		internal float[][] basis; // {1, x, x^2, ...}
		internal int segmentLength;

		/// <summary>для создания окна</summary>
		static float[] fillWindow(int step)
		{
			float[] window = new float[2 * step];
			var alpha = Math.PI / step;
			for (int i = 0; i < 2 * step; i++)
				window[i] = 0.5f * (float)(1 - Math.Cos(alpha * i));

			return window;
		}

		/// <summary>Создание координатного базиса на сегменте [1, t, t^2, ..., t^order]
		/// [multipliedWindow] флаг создания базиса с "зашитым" в нем Окном</summary>
		internal void CreateBasis(bool multipliedWindow = false)
		{
			// Built in double because powers of t up to segmentLength^order lose precision in
			// float before orthogonalization.
			var basis_orig = new double[order + 1][];
			for (int o = 0; o <= order; o++)
			{
				var rr = new double[segmentLength]; 
				for (int t = 0; t < segmentLength; t++)
					rr[t] = Math.Pow((double)t, o);

				basis_orig[o] = rr;
			}

			// With the window folded in, every basis vector fades to zero at the start of the
			// segment.
			if (multipliedWindow) // умножение на окно
			{ 
				var window = fillWindow((segmentLength + 1) / 2);
				for (int o = 0; o <= order; o++)
					for (int t = 0; t < segmentLength; t++)
						basis_orig[o][t] *= window[t];
			}

			Orthogonalization.ModifiedGramSchmidt_WithNormalization(basis_orig, segmentLength);
			basis = new float[order + 1][];
			for (int i = 0; i <= order; i++) // convert basis to float
			{
				var part = new float[segmentLength];
				var bb = basis_orig[i];
				for (int q = 0; q < segmentLength; q++)
					part[q] = (float)bb[q];
				basis[i] = part;
			}
		}

		/// <summary>
		/// Returns the scale of vector that best fits residual under the subclass criterion.
		/// </summary>
		internal abstract float CalculateOptimalAlpha(float[] residual, float[] vector);

		/// <summary>
		/// Конструктор [Approximator]
		/// </summary>
		/// <param name="order">порядок полинома</param>
		/// <param name="segmentLength">длина сегмента аппроксимации</param>
		/// <param name="multipliedWindow">флаг создания базиса с "зашитым" в нем Окном</param>
		public PolynomialSegmentApproximator(int order, int segmentLength, 
			bool multipliedWindow = false)
		{
			// A fit of this order needs at least order+1 points, otherwise the basis is
			// degenerate.
			if (order < 0 || segmentLength < order + 1)
				throw new ArgumentException();
			this.order = order;
			this.segmentLength = segmentLength;

			CreateBasis(multipliedWindow);
		}

		/// <summary>
		/// Функция аппроксимации сигнала<para></para>
		/// Контракт НЕ требует у data нулевых краевых участков, а также НЕ изменяет data
		/// </summary>
		/// <param name="data">сигнал для аппроксимации</param>
		/// <param name="index">начало сегмента в data</param>
		/// <param name="accuracy">точность сшивки отклонений, рекомендуемое значение = 0.99-0.999 (вменяемое 0.95, терпимое 0.9)</param>
		/// <param name="maxIterationCount">максимальное число повторов алгоритма аппроксимации (100 за глаза, рекомендуемое значение = 10-20)</param>
		/// <returns>аппроксимированный сигнал</returns>
		public float[] Approximate(float[] data, int index, float accuracy, int maxIterationCount)
		{
			if (data == null)
				throw new ArgumentNullException();
			if (index < 0)
				throw new ArgumentException();
			int
			length = data.Length;
			if (length < index + segmentLength)
				throw new ArgumentException();

			// Works on a copy, so data is never modified.
			var residual = new float[segmentLength]; // buffer for manipulation
			Array.Copy(data, index, residual, 0, segmentLength);

			float[] yfit = new float[segmentLength]; // just buffer
			float minError = float.MaxValue;
			int i;
			// Coordinate descent: each pass refits every basis vector against the current residual
			// and accumulates the result in yfit.
			for (i = 0; i < maxIterationCount; i++)
			{
				for (int k = 0; k <= order; k++) // pass over basis
				{
					var vector = basis[k];

					var alpha = CalculateOptimalAlpha(residual, vector);

					for (int j = 0; j < segmentLength; j++)
					{
						var rr = alpha * vector[j];
						yfit[j] += rr; // накопление результата
						residual[j] -= rr; // невязка
					}
				}

				// Stops once the L1 error falls by less than the accuracy factor; e.g.
				// accuracy=0.99, minError=100 stops at any error >= 99. The last pass stays in
				// yfit.
				var error = MatrixAlgebra.Basic.SumAbsArray(residual);
				// опасность осцилляций
				if (error >= accuracy * minError) // если ошибка уменьшилась НЕ сильно (меньше чем в accuracy раз) 
					break; // то дальше смотреть нет смысла, но результат оставить
				else
					minError = error;
			}

			return yfit;
		}

		#endregion
	}
}
