/*
 * Merges intervals separated by short gaps: within the set's overall span, gaps of at least
 * minGapLength are kept, and subtracting them from the span gives the result.
 */
using System.Linq;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
	public static class IntervalOperations
	{
		public static HalfOpenIntervalSet<long> RemoveSmallGaps(HalfOpenIntervalSet<long> set, long minGapLength)
		{
			int n = set.Count;
			if (n == 0)
				return new HalfOpenIntervalSet<long>();
			// Span from set[0].Begin to set[n-1].End: [0,10), [12,20), [30,40) with minimum 5
			// keeps only the gap [20,30) and gives [0,20), [30,40).
			var n0 = new Interval<long>(set[0].Begin, set[n - 1].End);
			var setContraries = (HalfOpenIntervalSet<long>)n0 - set;
			var setContrariesFiltered = new HalfOpenIntervalSet<long>(
				setContraries.Where(x => (x.End - x.Begin) >= minGapLength).ToList());
			return (HalfOpenIntervalSet<long>)n0 - setContrariesFiltered;
		}
	}
}
