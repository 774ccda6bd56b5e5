/*
 * Removes a slowly varying trend from a stream, and the output lags the input by segmentLength
 * samples. DoFilter feeds input into srcData in chunks that end at nodes. At each node,
 * Approximate fits a least-absolute-deviation polynomial to the last 2*step samples, windows it
 * and overlap-adds it into dstData. The output is the delayed source, minus that trend when
 * active.
 */
using System;
using System.Linq;

using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;


namespace MelraVex.MathLib.FuncApproximation
{
	public class TrendFilter : Filter
	{
		// parameters:
		private int step;
		private int segmentLength;
		private float[] window;
		private PolynomialSegmentApproximator approximator;
		/// <summary>точность сшивки отклонений, рекомендуемое значение = 0.99-0.999 (вменяемое 0.95, терпимое 0.9)</summary>
		private float accuracy = 0.99f;
		/// <summary>максимальное число повторов алгоритма аппроксимации (100 за глаза, рекомендуемое значение = 10-20)</summary>
		private int maxIterationCount = 20;

		// buffers for online processing:
		private int remToNode; // for detecting nodes
		private float[] approxBuffer; // segment
		private float[] trendBuffer; // segment
		private CyclicBuffer<float> srcData; // source input data
		private CyclicBuffer<float> dstData; // accumulated trend

		private float[] CreateCosWindow(int step)
		{
			float[] window = new float[2 * step];
			var alpha = Math.PI / step;
			for (int i = 0; i < 2 * step; i++)
				window[i] = 0.5f * (float)(1 - Math.Cos(alpha * i));
			return window;
		}

		public TrendFilter(int order, int step)
		{
			this.step = step;
			segmentLength = 2 * step;

			approximator = new PolynomialApproximatorByLAD(order, segmentLength);
			// The first fit waits for a full segment; after that, nodes come every step samples.
			remToNode = segmentLength;

			phaseDelay = segmentLength;
			var 
			order2 = CyclicBuffer<float>.GetOrder(2 * segmentLength);
			srcData = new CyclicBuffer<float>(order2);
			dstData = new CyclicBuffer<float>(order2);
			window = CreateCosWindow(step);
			approxBuffer = new float[segmentLength];
			trendBuffer = new float[segmentLength];

			// With quantile 0.5 the threshold becomes half the summed |basis|, the same weighted
			// median that the LAD fit uses.
			approximatorOffline = new PiecewisePolynomialApproximatorByQuantile(order, step, 0.5);
		}

		#region int DoFilter(...)

		public override int DoFilter(
			float[] sourceData, float[] destinationData,
			int sourceIndex, int destinationIndex, int count)
		{
			int
			sourceLength = sourceData.Length,
			destinationLength = destinationData.Length;
			if (count < 0 || sourceIndex < 0 || destinationIndex < 0 ||
				sourceIndex + count > sourceLength || destinationIndex + count > destinationLength)
				throw new Exception();

			long
			position = srcData.Position;

			int 
			remCount = count,
			currentCount = Math.Min(remCount, remToNode);
			for (int 
				sourceIndexCur = sourceIndex, destinationIndexCur = destinationIndex;
				remCount > 0; )
			{
				srcData.Append(sourceData, sourceIndexCur, currentCount); 
				remToNode -= currentCount;
				if (remToNode == 0)
				{
					Approximate();
					remToNode = step;
				}

				// Reading segmentLength behind the write position keeps the output behind the last
				// step of dstData, which still awaits its second overlapping window.
				srcData.Read(position - segmentLength, destinationData, destinationIndexCur, currentCount);
				if (active)
				{
					dstData.Read(position - segmentLength, trendBuffer, 0, currentCount);
					for (int k = 0; k < currentCount; k++)
						destinationData[destinationIndexCur + k] -= trendBuffer[k];
				}

				position			+= currentCount;
				remCount			-= currentCount;
				sourceIndexCur		+= currentCount;
				destinationIndexCur += currentCount;
				currentCount = Math.Min(remCount, remToNode);
			}

			return count;
		}

		#endregion

		#region void Approximate()

		private void Approximate()
		{
			// Rounds down to a node; since chunks stop at nodes, Position should already be one.
			var // должно делиться на step
			position = srcData.Position / step * step;
			if (position < segmentLength)
				return; // еще рановато => ждем ноды в нормальном месте

			srcData.Read(position - segmentLength, approxBuffer, 0, segmentLength);

			approxBuffer = approximator.Approximate(approxBuffer, 0, accuracy, maxIterationCount);

			// Only the first segment (position == segmentLength) has nothing to blend with, so its
			// first half keeps full weight and only its second half is windowed.
			var startIndex = position > segmentLength? 0: step;
			for (int i = startIndex; i < segmentLength; i++)
				approxBuffer[i] *= window[i];

			if (startIndex == step) // first segment
				dstData.Append(approxBuffer, 0, segmentLength); 
			else // последующие сегменты
			{
				// At a hop of step the window sums to one, w[i] + w[i+step] = 0.5(1-cos a) +
				// 0.5(1+cos a) = 1, so adding the new first half onto the previous second half
				// cross-fades them; with step=2 the weights are 0 and 1, then 0.5 and 0.5.
				var tailPos = position - segmentLength; // позиция начала буфера
				for (int i = 0; i < step; i++)
					dstData[tailPos + i] += approxBuffer[i];
				// The second half is appended unfinished; the next node adds onto it.
				dstData.Append(approxBuffer, step, step); 
			}
		}

		#endregion


		#region Offline

		PiecewisePolynomialApproximatorByQuantile approximatorOffline;

		#endregion
	}
}
