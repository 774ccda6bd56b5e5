namespace MelraVex.MathLib.Basic
{
    /// <summary>
    /// Bounds of one QRS-T complex, in seconds.
    /// </summary>
    public class QRST
    {
        public double RefPoint { get; set; }
        public double QRSBegin { get; set; }
        public double QRSEnd { get; set; }
        public double TEnd { get; set; }
        /// <summary>
        /// Only normal complexes are used for ST measurement.
        /// </summary>
        public bool IsNormal { get; set; }
    }
}
