namespace MelraVex.Common
{
    /// <summary>
    /// Units of a curve's values.
    /// </summary>
    public enum CurveUnits
    {
        CURVE_YUNITS_NONE,
        CURVE_YUNITS_MV,
        CURVE_YUNITS_G
    }
}
