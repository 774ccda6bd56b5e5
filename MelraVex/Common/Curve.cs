namespace MelraVex.Common
{
    /// <summary>
    /// Description of one channel of a recording, without its samples.
    /// </summary>
    public class Curve
    {
        public CurveType Type { get; }
        public CurveSubType SubType { get; }
        public CurveUnits Units { get; }
        /// <summary>
        /// Samples per second.
        /// </summary>
        public float Frequency { get; }
        public string Name { get; }

        public Curve(CurveType type, CurveSubType subType, CurveUnits units, float frequency, string name)
        {
            Type = type;
            SubType = subType;
            Units = units;
            Frequency = frequency;
            Name = name;
        }
    }
}
