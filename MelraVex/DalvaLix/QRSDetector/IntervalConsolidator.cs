/*
 * Rewrites a byte mask so that only runs of one code, and the long gaps between them, survive.
 * Each sample equal to srcIntervalCode becomes dstIntervalCode. A gap shorter than minGapLength
 * that ends at such a sample is filled with dstIntervalCode, and a gap of minGapLength or more
 * becomes dstGapCode. Output goes out from destination.Position, which is advanced. Samples of a
 * gap still shorter than minGapLength are held back, so the destination can lag the source by up
 * to minGapLength - 1 samples until that gap is settled.
 */
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.QRSDetector
{
    public class IntervalConsolidator
    {
        private CyclicBuffer<byte> source;
        private CyclicBuffer<byte> destination;
        private byte srcIntervalCode;
        private byte dstIntervalCode;
        private byte dstGapCode;
        private int minGapLength;
        private long currentIndex;

        /// <summary>
        /// Counts source samples since the last interval sample and carries over between Analyze
        /// calls.
        /// </summary>
        public long gapLength;

        public IntervalConsolidator
            (
            CyclicBuffer<byte> source,
            CyclicBuffer<byte> destination,
            byte srcIntervalCode,
            byte dstIntervalCode,
            byte dstGapCode,
            int minGapLength
            )
        {
            this.source = source;
            this.destination = destination;
            this.srcIntervalCode = srcIntervalCode;
            this.dstIntervalCode = dstIntervalCode;
            this.dstGapCode = dstGapCode;
            this.minGapLength = minGapLength;
            currentIndex = source.Position;
            gapLength = 0;
        }

        public void Analyze()
        {
            long i = source.Position;
            long j = destination.Position;

            byte cur;
            long k;
            for (long l = currentIndex; l < i; l++)
            {
                cur = source[l];
                if (cur == srcIntervalCode)
                {
                    // Example with minGapLength 13: a gap of 5 followed by an interval sample
                    // writes 6 interval codes.
                    if (gapLength < minGapLength)
                    {
                        for (k = 0; k < gapLength; k++)
                            destination[j + k] = dstIntervalCode;
                        j += gapLength;
                    }

                    destination[j] = dstIntervalCode;
                    j++;

                    gapLength = 0;
                }
                else
                {
                    gapLength++;
                    // When the gap reaches minGapLength, the whole held-back gap is written at
                    // once; after that each gap sample is written as it arrives.
                    if (gapLength == minGapLength)
                    {
                        for (k = 0; k < gapLength; k++)
                            destination[j + k] = dstGapCode;
                        j += gapLength;
                    }
                    else
                        if (gapLength > minGapLength)
                        {
                            destination[j] = dstGapCode;
                            j++;
                        }
                }
            }
            currentIndex = i;
            destination.Position = j;
        }

        /// <summary>
        /// Clears the open gap and restarts reading at the current source position.
        /// </summary>
        public void Reset()
        {
            // destination.Position is left as it is; the caller realigns it.
            gapLength = 0;
            currentIndex = source.Position;
        }
    }
}
