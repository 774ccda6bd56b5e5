/*
 * Sets up a single-lead chain at 250 Hz: a resampler from the input rate, a second-order
 * Butterworth low-pass with cutoff 35, and a 125-tap filter whose taps are all 1/125, which makes
 * it a moving average. Four rings for the signal, smoothed, filtered and derivative signals share
 * one capacity derived from storableSegmentDuration, and their starting positions are pulled back
 * by the accumulated filter delays.
 */
using MelraVex.MathLib.Resampling;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
	public class ECGFiltration
	{
		private double initialSamplingRate;

		private readonly int maxPortionLength;
		public int MaxPortionLength => maxPortionLength;

		
		private CyclicBuffer<float> signal;
		private CyclicBuffer<float> smoothingSignal;
		private CyclicBuffer<float> filteredSignal;
		private CyclicBuffer<float> derivedSignal;

		private OnLineStepwiseSignalResampler resampler;
		private OnlineFilter<float, float> filterLF; 
		private OnlineFilter<float, float> filterMedian;

		private float[] buffer1;
		private float[] buffer2;

		public int SamplingRate = 250;

		public ECGFiltration(double initialSamplingRate, double storableSegmentDuration, double maxPortionDuration)
		{
			this.initialSamplingRate = initialSamplingRate;

			resampler = new OnLineStepwiseSignalResampler(initialSamplingRate, SamplingRate);

			int order = 2;
			int delay = 1;
			double[][] filterCoefficients = ButterworthIIRF_Designing.GetCoefficients_1_Standard(
				FilterType.LowPassFilter, order, 1, SamplingRate, 35);
			filterLF = new OnlineIIRFilter_Float(filterCoefficients, delay);


			int incr = 125;
			// 62 samples, the centre of the 125-tap window.
			int delayF = (incr - 1) / 2;
			double[] pulseCharacteristic = new double[incr];
			for (int i = 0; i < incr; i++)
				pulseCharacteristic[i] = 1.0 / incr;
			filterMedian = new OnlineFIRFilter_Float(pulseCharacteristic, delayF);

			int maxSignalScale = (int)(this.SamplingRate * storableSegmentDuration + 0.5);
			int maxSignalOrder = CyclicBuffer<float>.GetOrder(maxSignalScale);
			signal = new CyclicBuffer<float>(maxSignalOrder);
			// The offsets equal the cumulative delays: 1 for smoothing, 1 + 62 = 63 for filtering
			// and 64 for the derivative.
			smoothingSignal = new CyclicBuffer<float>(maxSignalOrder) { Position = (-delay) };
			filteredSignal = new CyclicBuffer<float>(maxSignalOrder) { Position = (-(delay + delayF)) };
			derivedSignal = new CyclicBuffer<float>(maxSignalOrder) { Position = (-(delay + delayF + 1)) };

			// maxPortionLength counts input samples, while the buffers count 250 Hz samples plus
			// 10 spare: 500 Hz with 1 s gives 500 and 260.
			maxPortionLength = (int)(initialSamplingRate * maxPortionDuration + 0.5);
			int bufferLength = (int)(this.SamplingRate * maxPortionDuration + 0.5) + 10;
			this.buffer1 = new float[bufferLength];
			this.buffer2 = new float[bufferLength];
		}
	}
}
