namespace MelraVex.MathLib.Basic
{
    /// <summary>
    /// ST levels of one cell, one per channel in volts; null where the channel has no level.
    /// </summary>
    public class STLevelInfo
    {
        public float?[] STLevels { get; }

        public STLevelInfo(float?[] stLevels)
        {
            STLevels = stLevels;
        }
    }
}
