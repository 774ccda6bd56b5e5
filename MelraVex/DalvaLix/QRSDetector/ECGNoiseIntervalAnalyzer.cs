/*
 * Turns a per-sample byte pattern mask into a two-code noise mask in two stages, each run by an
 * IntervalConsolidator. First each nonzero pattern code becomes 1, and runs of 1 are joined across
 * zero runs shorter than 13 samples. Then a sample is marked noise (2) if its pattern code is 2 or
 * it falls in a zero run of 13 or more, and noise runs are joined across gaps shorter than 50.
 * Analyze reads only samples before the source's current Position, so the caller advances that
 * Position first.
 */
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.QRSDetector
{
    public class ECGNoiseIntervalAnalyzer
    {
        private CyclicBuffer<byte> source;
        private CyclicBuffer<byte> destination;
        private long currentIndex;
        private CyclicBuffer<byte> varMarker;
        private CyclicBuffer<byte> varIntervals;
        private CyclicBuffer<byte> noiseMarker;

        private IntervalConsolidator varConsolidator;
        private IntervalConsolidator noiseConsolidator;
        public ECGNoiseIntervalAnalyzer(CyclicBuffer<byte> source, CyclicBuffer<byte> destination)
        {
            this.source = source;
            this.destination = destination;
            currentIndex = source.Position;

            // All three working masks start at the source's Position, so one index names the same
            // sample in every buffer.
            varMarker = CyclicBuffer<byte>.FromLength(source.Length);
            varMarker.Position = currentIndex;
            varIntervals = CyclicBuffer<byte>.FromLength(destination.Length);
            varIntervals.Position = currentIndex;
            noiseMarker = CyclicBuffer<byte>.FromLength(destination.Length);
            noiseMarker.Position = currentIndex;

            const byte VAR = 1;
            const byte NOISE = 2;

            const byte DST_VAR = 1;
            const byte DST_NON_VAR = 0;

            const byte DST_NOISE = 2;
            const byte DST_NON_NOISE = 1;

            varConsolidator = new IntervalConsolidator(
                varMarker, varIntervals, VAR, DST_VAR, DST_NON_VAR, 13);

            noiseConsolidator = new IntervalConsolidator(
                noiseMarker, destination, NOISE, DST_NOISE, DST_NON_NOISE, 50);
        }

        public void Analyze()
        {
            long i = source.Position;
            long j, k;
            while (currentIndex < i)
            {
                varMarker[currentIndex] = (byte)((source[currentIndex] == 0) ? 0 : 1);
                currentIndex++;
            }
            varMarker.Position = i;
            varConsolidator.Analyze();

            j = varIntervals.Position;
            k = noiseMarker.Position;
            while (k < j)
            {
                // varIntervals is 0 only where a zero run reached 13 samples, so such flat
                // stretches count as noise here.
                noiseMarker[k] = ((source[k] == 2) || (varIntervals[k] == 0)) ? (byte)2 : (byte)1;
                k++;
            }

            // Samples already coded 2 are noise whatever the first stage decides, so they are
            // marked now, ahead of varIntervals. The loop stops at the first other code and leaves
            // the rest until varIntervals catches up.
            while (k < i && source[k] == 2)
            {
                noiseMarker[k] = 2;
                k++;
            }
            noiseMarker.Position = k;
            
            noiseConsolidator.Analyze();
        }

        public void Reset()
        {
            currentIndex = source.Position;
            varMarker.Position = currentIndex;
            varIntervals.Position = currentIndex;
            noiseMarker.Position = currentIndex;
            varConsolidator.Reset();
            noiseConsolidator.Reset();
        }
    }
}
