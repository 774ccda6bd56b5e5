using System.Collections.Generic;

namespace MelraVex.MathLib.Common
{
    /// <summary>
    /// An online episode analyzer: Time is how far the input has been seen, Analyze returns
    /// the episodes closed since the last call, LastEnd is the end of the last one and
    /// IsOpen tells whether an episode is running at Time.
    /// </summary>
    public interface IAnalyzer
    {
        double Time { get; }
        double? LastEnd { get; }
        bool IsOpen { get; }
        List<Interval<double>> Analyze();
    }
}
