namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Streaming Butterworth filter with its cut-off at the -3 dB point.
    /// </summary>
    public class OnlineButterworthIIRFilter_Float : OnlineIIRFilter_Float, IOfflineFilter<float, float>
    {
        /// <param name="frequency">cut-off [Hz]</param>
        /// <param name="samplingRate">sampling rate [Hz]</param>
        /// <param name="order">order of the low-pass prototype</param>
        /// <param name="type">low-pass or high-pass</param>
        public OnlineButterworthIIRFilter_Float(double frequency, double samplingRate, int order, FilterType type)
            : base(ButterworthIIRF_Designing.GetCoefficients_1_Standard(type, order, 1, samplingRate, frequency))
        {
        }
    }
}
