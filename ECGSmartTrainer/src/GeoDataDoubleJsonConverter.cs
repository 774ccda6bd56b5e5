namespace ECGSmartTrainer
{
    /// <summary>
    /// Writes coordinates and altitude with up to seven decimals (about a centimetre), in the
    /// invariant culture.
    /// </summary>
    public class GeoDataDoubleJsonConverter : DoubleFormatConverter
    {
        protected override string Format => "0.#######";
    }
}
