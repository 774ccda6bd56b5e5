namespace MelraVex.Common
{
    /// <summary>
    /// Role of a curve in a recording. Dii is ECG as read from a file, Filtered_ECG_Curve is ECG
    /// already filtered by a recorder. HorizontalAccel is the first of the three accelerometer
    /// axes, Accel the other two.
    /// </summary>
    public enum CurveType
    {
        Unknown,
        Dii,
        Filtered_ECG_Curve,
        Breath,
        HorizontalAccel,
        Accel
    }
}
