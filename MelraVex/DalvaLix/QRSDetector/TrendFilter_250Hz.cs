/*
 * Smooths one segment of a float signal at a time with a
 * RudimentaryTimeAndRankSmoothingFilter_Float built from two Gaussian windows of radius 20, with
 * sigma 4 and 2. Output lags input by winRadius samples: a segment's first winRadius samples only
 * prime the filter. Complete then supplies the last winRadius outputs from an extension past the
 * segment's end, and the next DoFilter starts a new segment. For a segment longer than winRadius,
 * DoFilter and Complete together return as many samples as were passed in.
 */
using System;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;

namespace MelraVex.DalvaLix.QRSDetector
{
    public class TrendFilter_250Hz
    {
        //1/(sigma*sqrt(2*pi))*exp(-x*x/(2*sigma*sigma)), x=-winRadius..winRadius
        private double[] GetGaussWindow(int winRadius, double sigma)
        {
            double A = 1/(sigma*Math.Sqrt(2*Math.PI));
            double B = 1/(2*sigma*sigma);
            double[] result = new double[2*winRadius+1];
            double t = A;
            // The loop covers i = 0..winRadius, so every tap, the centre one included, is set.
            for (int i = 0; i <= winRadius; ++i)
            {
                t = A*Math.Exp(-B*i*i);
                result[winRadius - i] = t;
                result[winRadius + i] = t;
            }
            return result;
        }

        private int winRadius = 20;
        private ILeftExtrapolator<float>  leftExtrapolator;
        private IRightExtrapolator<float> rightExtrapolator;
        private RudimentaryTimeAndRankSmoothingFilter_Float filter;
        private CyclicBuffer<float> source;
        private int bufferLength;
        private float[] buffer;

        private long totalCount = 0;

        public TrendFilter_250Hz()
        {
            double[] gaussWindow1 = GetGaussWindow(winRadius, 4); //smoothing window 
            double[] gaussWindow2 = GetGaussWindow(winRadius, 2); //detrending window
            leftExtrapolator = new LeftExtrapolator_AntisymmetricReflection_Float(winRadius + 1);
            rightExtrapolator = new RightExtrapolator_AntisymmetricReflection_Float(winRadius + 1);
            filter = new RudimentaryTimeAndRankSmoothingFilter_Float(gaussWindow1, gaussWindow2);
            // The 330 slots keep a segment's first winRadius + 1 samples readable at index 0 when
            // a call of up to 250 samples first takes the total past winRadius.
            source = CyclicBuffer<float>.FromLength(4 * winRadius + 250); //one second
            bufferLength = 1000;
            buffer = new float[bufferLength];
        }

        public void Start()
        {
            totalCount = 0;
            source.Position = 0;
        }

        //dstData должен иметь длину, достаточную для записи count отсчетов, начиная с dstIndex
        public int DoFilter(float[] srcData, float[] dstData, int srcIndex, int dstIndex, int count)
        {
            source.Append(srcData, srcIndex, count);

            // Until more than winRadius samples of the segment have arrived, they are only stored.
            if (totalCount+count <= winRadius)
            {
                totalCount += count;
                return 0; //пока это все (countData<=0), что мы можем сделать...
            }
            
            if (totalCount <= winRadius)
            {
                // The segment began at Position 0, so its first winRadius + 1 samples are read
                // from index 0. The left extrapolator turns them into winRadius samples before the
                // segment. Those, the samples held so far and the first t new samples go to
                // DoMuteFilter, which gets no output array.
                source.Read(0, buffer, 0, winRadius + 1);
                leftExtrapolator.SetSequence(buffer, 0, winRadius + 1);
                leftExtrapolator.ReadExtension(-winRadius, buffer, 0, winRadius);
                filter.DoMuteFilter(buffer, 0, winRadius);
                source.Read(0, buffer, 0, (int)totalCount);
                filter.DoMuteFilter(buffer, 0, (int)totalCount);
                
                int t = winRadius - (int)totalCount;
                if (t > 0) 
                    filter.DoMuteFilter(srcData, srcIndex, t);
                // Example with totalCount 5 and count 100: t = 15, totalCount becomes 5 + 100 = 105,
                // and 100 - 15 = 85 written samples are returned.
                totalCount += count;
                
                filter.DoFilter(srcData, dstData, srcIndex + t, dstIndex, count - t);
                return count - t;
            }
            
            // Once primed, each call writes as many samples as it receives.
            filter.DoFilter(srcData, dstData, srcIndex, dstIndex, count);
            totalCount += count;
            return count;
        }

        //dstData должен иметь длину, достаточную для записи winRadius отсчетов, начиная с dstIndex
        public int Complete(float[] dstData, int dstIndex)
        {
            // No samples since Start or the last Complete means there is no open segment to close.
            if (totalCount == 0) 
                return 0;
           
            // The last winRadius + 1 samples are extended winRadius samples past the end, and
            // filtering that extension yields the segment's final winRadius outputs.
            source.Read(source.Position - (winRadius + 1), buffer, 0, winRadius + 1);
            rightExtrapolator.SetSequence(buffer, 0, winRadius + 1);
            rightExtrapolator.ReadExtension(0, buffer, 0, winRadius);
            filter.DoFilter(buffer, dstData, 0, dstIndex, winRadius);
            totalCount = 0;
            // Position returns to 0 so that the next segment's priming reads its first samples
            // from index 0.
            source.Position = 0;
            return winRadius;
        }
    }
}
