/*
 * Removes a slow trend from a 250 Hz float signal, skipping samples that are marked as noise. Each
 * new sample gets a pattern code from its step against the previous sample, and
 * ECGNoiseIntervalAnalyzer turns those codes into a mask of 1s and 2s. Runs marked 1 are smoothed
 * segment by segment by TrendFilter_250Hz. Samples marked 2 take the input itself as trend, so
 * their output is zero. The output is input minus trend, lags the input, and DoFilter returns how
 * many samples it wrote.
 */
using System;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;

namespace MelraVex.DalvaLix.QRSDetector
{
    public class OnlineECGNoiseFilter_250Hz
    {
        CyclicBuffer<float> source;
        CyclicBuffer<byte> patternMask;
        CyclicBuffer<byte> noiseMask;
        CyclicBuffer<float> trend;
        CyclicBuffer<float> destination;

        private int srcCount = 0;
        private int srcLength = 250;
        private int dstLength = 500;

        TrendFilter_250Hz filter;
        ECGNoiseIntervalAnalyzer intervalAnalyzer;

        float[] srcBuffer;
        float[] dstBuffer;

        /// <summary>
        /// All five cyclic buffers are indexed by the same sample number, so source, noiseMask,
        /// trend and destination line up position for position.
        /// </summary>
        public OnlineECGNoiseFilter_250Hz()
        {
            source = CyclicBuffer<float>.FromLength(250);
            patternMask = CyclicBuffer<byte>.FromLength(250);
            noiseMask = CyclicBuffer<byte>.FromLength(250);
            trend = CyclicBuffer<float>.FromLength(250);
            destination = CyclicBuffer<float>.FromLength(250);

            intervalAnalyzer = new ECGNoiseIntervalAnalyzer(patternMask, noiseMask);
            // Seeding the slot before the first sample with 2 means the first sample never looks
            // like the end of a run of 1, so Complete is not called before any filtering.
            noiseMask[-1] = 2;

            filter = new TrendFilter_250Hz();

            srcBuffer = new float[srcLength];
            dstBuffer = new float[dstLength];
        }

        //srcCount не должен превышать 250
        //dstData должен иметь длину, достаточную для записи 2*srcCount отсчетов, начиная с dstDataIndex
        private int DoFilterSmallPortion(float[] srcData, float[] dstData, int srcDataIndex, int dstDataIndex, int count)
        {
            long i, j, t1, t2, t3, t4;
            int p;
            t1 = source.Position;
            source.Append(srcData, srcDataIndex, count);
            t2 = source.Position;

            for (i = t1; i < t2; ++i)
            {
                // A step of at least 0.001 in size gives code 2, an exactly repeated value gives
                // 0, and any smaller nonzero step gives 1.
                float dif = source[i] - source[i - 1];
                if ((dif <= -0.001f) || (dif >= 0.001f))
                    patternMask[i] = 2;
                else
                    if (dif == 0)
                        patternMask[i] = 0;
                    else
                        patternMask[i] = 1;
            }
            patternMask.Position = t2;

            t1 = noiseMask.Position;
            intervalAnalyzer.Analyze();
            t2 = noiseMask.Position;

            t3 = trend.Position;
            i = t1;
            byte prevHistoryMask;
            byte histoyMask;
            while (i < t2)
            {
                prevHistoryMask = noiseMask[i - 1];
                histoyMask = noiseMask[i];

                // Samples marked 1 are collected and handed to the trend filter 250 at a time.
                if (histoyMask == 1)
                {
                    srcBuffer[srcCount] = source[i];
                    ++srcCount;
                    ++i;
                    if (srcCount == srcLength)
                    {
                        p = filter.DoFilter(srcBuffer, dstBuffer, 0, 0, srcCount);
                        trend.Append(dstBuffer, 0, p);
                        srcCount = 0;
                    }
                }
                else
                {
                    // A sample not marked 1 right after one marked 1 closes a run: the remainder
                    // is filtered, then Complete emits the segment's last winRadius trend samples.
                    if (prevHistoryMask == 1)
                    {
                        if (srcCount > 0)
                        {
                            p = filter.DoFilter(srcBuffer, dstBuffer, 0, 0, srcCount);
                            trend.Append(dstBuffer, 0, p);
                            srcCount = 0;
                        }
                        p = filter.Complete(dstBuffer, 0);
                        trend.Append(dstBuffer, 0, p);
                    }

                    if (histoyMask == 2)
                    {
                        // trend.Position equals the next sample index to fill. Each run marked 1
                        // yields as many trend samples as it had inputs once Complete runs,
                        // provided it is longer than the filter's 20-sample radius. The noise
                        // consolidator writes runs of 1 only after 50 samples, so no shorter run
                        // reaches this loop.
                        trend[trend.Position] = source[trend.Position];
                        ++trend.Position;
                    }
                    ++i;

                    if (histoyMask == 0)
                        break;
                }
            }

            // Flushing here keeps srcCount at zero between calls; the trend filter keeps the open
            // segment's state, so a run can span many calls.
            if (srcCount > 0)
            {
                p = filter.DoFilter(srcBuffer, dstBuffer, 0, 0, srcCount);
                trend.Append(dstBuffer, 0, p);
                srcCount = 0;
            }

            t4 = trend.Position;

            // Only samples with a fresh trend value get output, so the returned count can differ
            // from the input count.
            for (i = t3; i < t4; ++i)
                destination[i] = source[i] - trend[i];
            destination.Position = trend.Position;

            j = dstDataIndex;
            for (i = t3; i < t4; ++i)
            {
                dstData[j] = destination[i];
                ++j;
            }
            return (int)(t4 - t3);
        }

        //dstData должен иметь длину, достаточную для записи 2*count отсчетов, начиная с dstIndex
        public int DoFilter(float[] srcData, float[] dstData, int srcDataIndex, int dstDataIndex, int count)
        {
            // Input is taken in portions of at most 100 samples, within the 250-sample limit noted
            // for the small-portion routine.
            int maxPortionSize = 100;
            int p1 = 0;
            int p2 = 0;
            int countRest = count;
            while (countRest > 0)
            {
                int portionSize = Math.Min(countRest, maxPortionSize);
                int portionResultCount = DoFilterSmallPortion(srcData, dstData, srcDataIndex + p1, dstDataIndex + p2, portionSize);
                p1 += portionSize;
                p2 += portionResultCount;
                countRest -= portionSize;
            }

            return p2;
        }

        public void Reset()
        {
            // All positions return to 0 before the analyzer resets, because the analyzer restarts
            // from patternMask's Position.
            source.Position = 0;
            patternMask.Position = 0;
            noiseMask.Position = 0;
            trend.Position = 0;
            destination.Position = 0;

            intervalAnalyzer.Reset();
            noiseMask[-1] = 2;

            filter.Start();
        }
    }
}
