namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Streaming FIR filter: y[n] = sum over k of h[k] * x[n - k], computed in double, with
    /// the input history (zero at start) kept between calls. One output per input; the output
    /// lags by the declared delay (e.g. (length - 1) / 2 for a symmetric response).
    /// </summary>
    public class OnlineFIRFilter_Float : OnlineFilter<float, float>
    {
        private readonly double[] impulseResponse;
        private readonly double[] history;
        private int position;

        /// <param name="impulseResponse">h[0..M-1]</param>
        /// <param name="delay">declared output delay in samples, returned by TimeDelay</param>
        public OnlineFIRFilter_Float(double[] impulseResponse, int delay)
        {
            this.impulseResponse = (double[])impulseResponse.Clone();
            history = new double[impulseResponse.Length];
            TimeDelay = delay;
        }

        public override int DoFilter(
            float[] sourceData, float[] destinationData,
            int sourceIndex, int destinationIndex, int count)
        {
            int length = history.Length;
            for (int i = 0; i < count; i++)
            {
                history[position] = sourceData[sourceIndex + i];
                double sum = 0;
                int j = position;
                for (int k = 0; k < length; k++)
                {
                    sum += impulseResponse[k] * history[j];
                    j = j == 0 ? length - 1 : j - 1;
                }
                position = position + 1 == length ? 0 : position + 1;
                destinationData[destinationIndex + i] = (float)sum;
            }
            return count;
        }
    }
}
