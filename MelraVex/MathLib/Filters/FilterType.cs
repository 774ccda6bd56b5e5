namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Kind of frequency-selective filter. Callers written at different times use different
    /// spellings; the short names are aliases of the four kinds.
    /// </summary>
    public enum FilterType
    {
        LowPassFilter,
        HighPassFilter,
        BandPassFilter,
        BandRejectFilter,

        LowPass = LowPassFilter,
        LP = LowPassFilter,
        ITYPE_LOW_PASS = LowPassFilter,
        HighPass = HighPassFilter,
        BandPass = BandPassFilter,
        Bandpass = BandPassFilter
    }
}
