/*
 * Detects QRS complexes across several channels at once, one sample at a time. Each channel's
 * scaled sample feeds its own QRSDetector_200Hz. The detection functions from those detectors are
 * merged into one weighted function, and a channel whose function often sits near its threshold
 * gets a smaller weight. Peaks of the merged function are picked and merged within 40 samples,
 * then read 60 samples later. Adaptive median thresholds with a searchback sort them into beats
 * and noise. Each beat gets onset, end, reference point, an optional R-wave time and a width
 * class, and is returned, stored in qrsList and sent to the callback.
 */
using System;
using System.Collections.Generic;

namespace MelraVex.DalvaLix.QRSDetector
{
    internal class QRSDetector_MC_200Hz
    {
        private QRSDetector_200Hz[] singleChannelDetectors;
        internal int dimension;



        private QRSDetector.OnNewQRSEventDelegate onNewQRSEvent;

        /// <summary>
        /// Recomputed every time as nMedian plus th/512 of (sMedian - nMedian); with th at 230 that
        /// is about 45% of the way. For example, 50000 and 250000 give 139843. The long cast keeps
        /// th times the difference from overflowing int once the difference passes roughly 9.3
        /// million.
        /// </summary>
        internal int thresh;
        internal int th = 230;
        /// <summary>
        /// The smallest merged-function peak that is kept as a candidate; the constructor raises it
        /// to 40000 when there is more than one channel.
        /// </summary>
        internal int pkH_min = 20000;

        /// <summary>
        /// Ring length for funcBuf, hBuf and thrBuf. It must stay a power of two, because masking
        /// with length - 1 stands in for a modulo.
        /// </summary>
        internal int length;
        internal int mask;
        /// <summary>
        /// Absolute sample counter that starts at length. The time conversions subtract length, so
        /// the first sample maps to zero.
        /// </summary>
        internal int pos;
        /// <summary>
        /// Merged function per sample. hBuf holds released peak heights at their own positions, and
        /// thrBuf holds thresh at the delayed position.
        /// </summary>
        internal int[] funcBuf;
        internal int[] hBuf;
        internal int[] thrBuf;

        internal int sMedian_init = 250000;
        internal int nMedian_init = 50000;
        internal int rrMedian_init = 200;
        /// <summary>
        /// Candidate peaks located before this position, which is 75 samples after the first, are
        /// ignored.
        /// </summary>
        internal int begin;

        internal int sBufLen;
        internal int sBufMask;

        internal int sPos;
        /// <summary>
        /// Eight-slot rings of accepted beat heights (sBuf), noise peak heights (nBuf) and RR
        /// intervals in samples (rrBuf). Their medians drive the threshold and the searchback
        /// deadline.
        /// </summary>
        internal int[] sBuf;
        internal int sMedian;
        internal int nPos;
        internal int[] nBuf;
        internal int nMedian;
        internal int rrPos;
        internal int[] rrBuf;
        internal int rrMedian;
        /// <summary>
        /// Holds the largest delayed peak of each 200-sample window that passes without a beat.
        /// </summary>
        internal int[] rsetBuf;

        internal int rsetCount;
        /// <summary>
        /// Samples since the last accepted beat. When a beat is accepted, this value is stored as
        /// its RR interval.
        /// </summary>
        internal int count;
        /// <summary>
        /// The searchback candidate: its height, its count at detection, and the deadline in
        /// samples after which it may be accepted.
        /// </summary>
        internal int sbPeak;
        internal int sbLoc;
        internal int sbCount;
        internal int sbCount_init = 300;

        internal int initMax;
        internal int newPeak;
        internal int qrsDelay;
        internal int initBlank;
        internal bool firstPeak;

        /// <summary>
        /// Sorts a copy of the first dataLength values and returns the upper-middle one, so for the
        /// eight-slot rings it is the fifth smallest. The input array is left unchanged, and a
        /// length of zero yields 0.
        /// </summary>
        private int GetMedian(int[] data, int dataLength)
        {
            int[] tmp = new int[dataLength];
            Array.Copy(data, tmp, dataLength);
            Array.Sort(tmp);
            if (dataLength == 0)
                return 0;
            return tmp[dataLength >> 1];
        }

        private bool[] hVector_, hVector;
        /// <summary>
        /// Per channel, counts how many of the last comparisonSegmentLength delayed samples had a
        /// funcBuf/thrBuf ratio between 0.5 and 1.5, or below 0.01. The count starts at 1.
        /// </summary>
        private int[] noiseVector;
        internal double[] morphParams;

        /// <summary>
        /// Computes shape features from each analysable channel's sigBuf around peak t, onset b and
        /// end e, then combines them with the weights in coeffs. The windows are measured relative
        /// to t, so their sizes follow the detected width.
        /// </summary>
        private double[] GetMorphParams(int t, int b, int e, double[] coeffs)
        {
            double[] res = new double[dimension];
            double A = 0.0, C = 0.0, D = 0.0, E = 0.0, F = 0.0, G = 0.0;
            double tmp, mean;
            for (int i = 0; i < dimension; i++)
                if (AnalyzableChannelMask[i])
                {
                    // Narrowed and widened windows scale the distances from t by 0.7 and 1.3 and
                    // round them. For example, t = 100 and b = 90 give b1 = 93 and b2 = 87.
                    int b1 = (int)(t + 0.7 * (b - t) + 0.5);
                    int e1 = (int)(t + 0.7 * (e - t) + 0.5);
                    int b2 = (int)(t + 1.3 * (b - t) + 0.5);
                    int e2 = (int)(t + 1.3 * (e - t) + 0.5);
                    int b3 = e1;
                    // Two 21-sample windows start at the narrowed and the widened end points.
                    int e3 = e1 + 20;
                    int b4 = e2;
                    int e4 = e2 + 20;
                    // Baseline window, from 10 to 4 samples before the onset.
                    int b5 = b - 10;
                    int e5 = b - 4;
                    int[] sigBuf = singleChannelDetectors[i].sigBuf;

                    // S, S1 and S2 are variances, computed as mean square minus squared mean, over
                    // the onset-to-end window and over the narrowed and widened windows.
                    mean = 0.0;
                    double S = 0.0;
                    for (int x = b, y = e; x <= y; x++)
                    {
                        tmp = sigBuf[x & mask];
                        mean += tmp;
                        S += tmp * tmp;
                    }
                    S /= e - b + 1;
                    mean /= e - b + 1;
                    S -= mean * mean;
                    mean = 0.0;
                    double S1 = 0.0;
                    for (int x = b1, y = e1; x <= y; x++)
                    {
                        tmp = sigBuf[x & mask];
                        mean += tmp;
                        S1 += tmp * tmp;
                    }
                    S1 /= e1 - b1 + 1;
                    mean /= e1 - b1 + 1;
                    S1 -= mean * mean;
                    mean = 0.0;
                    double S2 = 0.0;
                    for (int x = b2, y = e2; x <= y; x++)
                    {
                        tmp = sigBuf[x & mask];
                        mean += tmp;
                        S2 += tmp * tmp;
                    }
                    S2 /= e2 - b2 + 1;
                    mean /= e2 - b2 + 1;
                    S2 -= mean * mean;
                    // S3, S4 and S5 instead measure the mean squared distance from the baseline
                    // meanFirst. They cover the complex itself and the two windows after its end.
                    double meanFirst = 0.0;
                    for (int x = b5, y = e5; x <= y; x++)
                        meanFirst += sigBuf[x & mask];
                    meanFirst /= e5 - b5 + 1;
                    double S3 = 0.0;
                    for (int x = b, y = e; x <= y; x++)
                    {
                        tmp = sigBuf[x & mask] - meanFirst;
                        S3 += tmp * tmp;
                    }
                    S3 /= e - b + 1;
                    double S4 = 0.0;
                    for (int x = b3, y = e3; x <= y; x++)
                    {
                        tmp = sigBuf[x & mask] - meanFirst;
                        S4 += tmp * tmp;
                    }
                    S4 /= e3 - b3 + 1;
                    double S5 = 0.0;
                    for (int x = b4, y = e4; x <= y; x++)
                    {
                        tmp = sigBuf[x & mask] - meanFirst;
                        S5 += tmp * tmp;
                    }
                    S5 /= e4 - b4 + 1;
                    A += S * coeffs[i];
                    C += S1 * coeffs[i];
                    D += S2 * coeffs[i];
                    E += S3 * coeffs[i];
                    F += S4 * coeffs[i];
                    G += S5 * coeffs[i];
                }
            // The ratios stay at zero when the weighted total is not positive, for example when no
            // channel is analysable.
            if (A > 0.0)
            {
                C /= A;
                D /= A;
            }
            else
                C = D = 0.0;
            if (E > 0.0)
            {
                F /= E;
                G /= E;
            }
            else
                F = G = 0.0;
            // Order: total variance, total baseline energy, then the four ratios that IsWide reads
            // at indexes 2 to 5.
            return new double[] { A, E, C, D, F, G };
        }

        /// <summary>
        /// A linear score over the RR log ratio, the QRS width and four shape ratios; the beat
        /// counts as wide when the score is zero or more. Width is taken in seconds of the
        /// 200-based time base, minus 0.1 and times 50, so 0.14 s gives 2.0.
        /// </summary>
        private bool IsWide(QRSDetector.QRSInfo qrs, double prem, double[] morphParams)
        {
            double riAreaW = prem;
            double qrsWidthW = (qrs.End - qrs.Begin - 0.1) * 50.0;
            double PAreaW = morphParams[2];
            double PAreaTopW = morphParams[3];
            double TAreaW = morphParams[4];
            double TAreaTopW = morphParams[5];
            double p = -0.243686 * riAreaW + 0.185731 * qrsWidthW - 0.592727 * PAreaW + 0.682125 * PAreaTopW - 0.266748 * TAreaW + 0.135451 * TAreaTopW - 0.116667;
            return p >= 0.0;
        }

        internal int pkH;
        internal int pkP;

        internal int peakH;
        internal int peakP;
        internal int tempPeakH, tempPeakP, tempPeakTime;

        internal int xh;
        internal int lastMax = 0;
        internal int maxTime = -1;
        internal int prevValue = 0;


        /// <summary>
        /// Every entry is true after construction. A false entry keeps the channel out of the
        /// weights, the merged function and the shape features, but its detector is still fed.
        /// </summary>
        public bool[] AnalyzableChannelMask { get; private set; }
        public double AmpFactor { get; private set; }
        public double RealSamplingRate { get; private set; }

        /// <summary>
        /// Added to every reported time after rate scaling.
        /// </summary>
        internal double timeShift = 0;
        /// <summary>
        /// Length in samples of the sliding window behind noiseVector. It is also the divisor that
        /// turns those counts into fractions.
        /// </summary>
        internal int comparisonSegmentLength = 2000;

        /// <summary>
        /// realSamplingRate is the rate the caller actually supplies. Analysis still runs on the
        /// 200-based grid, and only the reported times are rescaled.
        /// </summary>
        public QRSDetector_MC_200Hz(int dimension, QRSDetector.OnNewQRSEventDelegate onNewQRSEvent, double timeShift = 0, double ampFactor = 1.0, double realSamplingRate = 200.0)
        {
            if (dimension > 1)
                pkH_min = 40000;
            length = 4096;
            mask = length - 1;
            pos = length;
            funcBuf = new int[length];
            hBuf = new int[length];
            thrBuf = new int[length];
            begin = length + 75;
            sbCount = sbCount_init;
            // All four eight-slot rings start at position 8, which masks to slot 0.
            sPos = nPos = rrPos = sBufLen = 8;
            sBufMask = sBufLen - 1;
            sBuf = new int[sBufLen];
            nBuf = new int[sBufLen];
            rrBuf = new int[sBufLen];
            rsetBuf = new int[sBufLen];
            firstPeak = true;
            this.dimension = dimension;
            this.onNewQRSEvent = onNewQRSEvent;
            singleChannelDetectors = new QRSDetector_200Hz[dimension];
            for (int i = 0; i < dimension; i++)
                singleChannelDetectors[i] = new QRSDetector_200Hz();
            hVector = new bool[dimension];
            hVector_ = new bool[dimension];
            noiseVector = new int[dimension];
            for (int i = 0; i < dimension; i++)
                noiseVector[i] = 1;
            AnalyzableChannelMask = new bool[dimension];
            for (int i = 0; i < dimension; i++)
                AnalyzableChannelMask[i] = true;
            this.timeShift = timeShift;
            AmpFactor = ampFactor;
            RealSamplingRate = realSamplingRate;
        }

        /// <summary>
        /// History of reported beats in the unscaled 200-based time base. The R-wave scoring uses
        /// it to compare offsets in samples.
        /// </summary>
        private List<QRSDetector.QRSInfo> qrsList = new List<QRSDetector.QRSInfo>();

        /// <summary>
        /// Processes dataCount samples per channel, starting at dataIndex, one sample at a time.
        /// State carries over between calls, so blocks must arrive in order. A beat is reported at
        /// least 60 samples after its peak, so beats near the end of a block come out in a later
        /// call.
        /// </summary>
        public List<QRSDetector.QRSInfo> Analyse(float[][] data, int dataIndex, int dataCount, int rWaveChannelIndex = -1)
        {
            List<QRSDetector.QRSInfo> res = new List<QRSDetector.QRSInfo>();
            double[] pWeights = new double[dimension];

            // Th scales input floats to the integer range the detectors use: with AmpFactor 1, a
            // value of 1.0 becomes 200000. tempMul converts times from the 200-based grid to the
            // real rate; for example, a rate of 400 gives 0.5.
            double Th = 200000.0 / AmpFactor;
            double tempMul = 200.0 / RealSamplingRate;
            const double ratioMin0 = 0.2, ratioMax0 = 1, ratioMinEdge = 0.7, refCoefMax0 = 5;
            for (int m = 0; m < dataCount; m++)
            {
                int t1, t2, tMin, tMax;
                double ratio, sum;
                int v;
                QRSDetector_200Hz det;
                // The sample 61 behind pos enters the window. Once more than
                // comparisonSegmentLength samples have been processed, the sample that far further
                // back leaves it, which keeps noiseVector a sliding count.
                for (v = 0; v < dimension; v++)
                {
                    det = singleChannelDetectors[v];
                    t2 = det.funcBuf[(pos - 61) & mask];
                    t1 = det.thrBuf[(pos - 61) & mask];
                    ratio = t1 > 0 ? (double)t2 / t1 : 1.0;
                    if (0.5 < ratio && ratio < 1.5 || ratio < 0.01)
                        noiseVector[v]++;
                    if (pos - length > comparisonSegmentLength)
                    {
                        t2 = det.funcBuf[(pos - 61 - comparisonSegmentLength) & mask];
                        t1 = det.thrBuf[(pos - 61 - comparisonSegmentLength) & mask];
                        ratio = t1 > 0 ? (double)t2 / t1 : 1.0;
                        if (0.5 < ratio && ratio < 1.5 || ratio < 0.01)
                            noiseVector[v]--;
                    }
                }
                // The fraction a is clamped to 0.2–0.7 and mapped linearly onto refCoef 1–5. For
                // example, a = 0.45 gives refCoef 3 and a raw weight of 1/3. The weights of
                // analysable channels are then normalised to sum to 1.
                sum = 0.0;
                for (v = 0; v < dimension; v++)
                {
                    double a = (double)noiseVector[v] / comparisonSegmentLength;
                    if (a < ratioMin0)
                        a = ratioMin0;
                    else if (a > ratioMinEdge)
                        a = ratioMinEdge;
                    double refCoef = ratioMax0 + (refCoefMax0 - ratioMax0) / (ratioMinEdge - ratioMin0) * (a - ratioMin0);
                    pWeights[v] = 1.0 / refCoef;
                    if (AnalyzableChannelMask[v])
                        sum += pWeights[v];
                }
                for (v = 0; v < dimension; v++)
                    if (AnalyzableChannelMask[v])
                        pWeights[v] /= sum;

                xh = 0;
                for (v = 0; v < dimension; v++)
                {
                    // Every channel detector gets the sample, whether or not the channel is
                    // analysable.
                    singleChannelDetectors[v].Analyse((int)(data[v][dataIndex + m] * Th));
                    if (AnalyzableChannelMask[v])
                    {
                        // Each channel's function is capped softly: the threshold, floored at
                        // sMedian_init, is tripled, and any excess above that is compressed
                        // 16-fold. For example, a threshold of 100000 becomes 750000, and a
                        // function value of 910000 becomes 760000.
                        tMin = singleChannelDetectors[v].funcBuf[pos & mask];
                        tMax = singleChannelDetectors[v].thrBuf[pos & mask];
                        if (tMax < sMedian_init)
                            tMax = sMedian_init;
                        tMax += tMax << 1;
                        if (tMin > tMax)
                            tMin = tMax + ((tMin - tMax) >> 4);
                        xh += (int)(tMin * pWeights[v]);
                    }
                }
                funcBuf[pos & mask] = xh;


                // lastMax follows a rise, and maxTime counts samples since that maximum. The peak
                // is released once the function drops below half of it or 20 samples pass. It is
                // then kept only if it reaches pkH_min, lies at or after begin, and none of the
                // previous 10 samples exceeds it.
                pkH = 0;
                if (maxTime >= 0)
                    maxTime++;
                if (xh > prevValue && xh > lastMax)
                {
                    lastMax = xh;
                    maxTime = 0;
                }
                else if (xh < (lastMax >> 1) || maxTime > 19)
                {
                    pkH = lastMax;
                    pkP = pos - maxTime;
                    lastMax = 0;
                    maxTime = -1;
                    if (pkH >= pkH_min && pkP >= begin)
                    {
                        for (int i = pos - 1, t = pos - 10; pkH > 0 && i >= t; i--)
                            if (funcBuf[i & mask] > pkH)
                                pkH = 0;
                    }
                    else
                        pkH = 0;
                }
                // A peak within 40 samples of the held one replaces it only if it is higher. A
                // peak more than 40 samples later releases the held one. With no new peak, the
                // held one is released once it is 59 samples old.
                peakP = peakH = 0;
                if (pkH > 0)
                {
                    if (pkP - tempPeakP > 40)
                    {
                        peakH = tempPeakH;
                        peakP = tempPeakP;
                        tempPeakH = pkH;
                        tempPeakP = pkP;
                    }
                    else if (pkH > tempPeakH)
                    {
                        tempPeakH = pkH;
                        tempPeakP = pkP;
                    }
                }
                else if (tempPeakH > 0 && pos - tempPeakP >= 59)
                {
                    peakH = tempPeakH;
                    peakP = tempPeakP;
                    tempPeakH = 0;
                }
                // Clears the ring slot being reused, so a peak from 4096 samples earlier cannot be
                // read again. A released peak is written at its own position and read back 60
                // samples behind pos.
                hBuf[pos & mask] = 0;
                if (peakH > 0)
                    hBuf[peakP & mask] = peakH;
                newPeak = hBuf[(pos - 60) & mask];
                count++;

                // With one channel, a peak arriving within 11 samples of the median RR is raised
                // by a quarter; for example, 40000 becomes 50000.
                if (dimension == 1)
                {
                    t2 = count - rrMedian;
                    if (t2 < 0)
                        t2 = -t2;
                    if (t2 < 12)
                        newPeak += newPeak >> 2;
                }
                qrsDelay = 0;
                if (newPeak > 0)
                {
                    // On the first delayed peak, the signal ring is filled with sMedian_init, the
                    // RR ring is set to 200, and count is set to 200. The first interval is
                    // therefore measured as if a beat had come 200 samples earlier.
                    if (firstPeak)
                    {
                        for (int i = 0; i < sBufLen; i++)
                            sBuf[i] = sMedian_init;
                        sMedian = GetMedian(sBuf, sBufLen);
                        thresh = nMedian + (int)((long)th * (sMedian - nMedian) >> 9);
                        for (int i = 0; i < sBufLen; i++)
                            rrBuf[i] = rrMedian_init;
                        nMedian = nMedian_init;
                        count = rrMedian_init;
                        firstPeak = false;
                    }
                    // sPos and rrPos always advance together, so both rings are written at the
                    // same slot. The searchback deadline becomes 1.5 times the median RR (200
                    // gives 300), and qrsDelay 60 points back to the peak's position.
                    if (newPeak > thresh)
                    {
                        sBuf[sPos & sBufMask] = newPeak;
                        sMedian = GetMedian(sBuf, sBufLen);
                        rrBuf[sPos & sBufMask] = count;
                        rrMedian = GetMedian(rrBuf, sBufLen);
                        sbCount = rrMedian + (rrMedian >> 1);
                        qrsDelay = 60;
                        count = rsetCount = initMax = initBlank = sbPeak = 0;
                        sPos++;
                        rrPos++;
                        thresh = nMedian + (int)((long)th * (sMedian - nMedian) >> 9);
                    }
                    else
                    {
                        // The noise median never drops below nMedian_init. A noise peak becomes
                        // the searchback candidate if it is the largest so far and at least a
                        // third of the median RR has passed, that is, when 3·count ≥ rrMedian.
                        nBuf[nPos & sBufMask] = newPeak;
                        nMedian = GetMedian(nBuf, sBufLen);
                        if (nMedian < nMedian_init)
                            nMedian = nMedian_init;
                        if (newPeak > sbPeak && count + (count << 1) >= rrMedian)
                        {
                            sbPeak = newPeak;
                            sbLoc = count;
                        }
                        nPos++;
                        thresh = nMedian + (int)((long)th * (sMedian - nMedian) >> 9);
                    }
                }
                // If no beat is accepted by the deadline, the best candidate above half the
                // threshold is taken as a beat. count becomes the number of samples since that
                // candidate, and qrsDelay adds the 60-sample read delay. For example, count 310
                // with sbLoc 180 gives count 130 and qrsDelay 190.
                if (count > sbCount && sbPeak > thresh >> 1)
                {
                    sBuf[sPos & sBufMask] = sbPeak;
                    sMedian = GetMedian(sBuf, sBufLen);
                    rrBuf[rrPos & sBufMask] = sbLoc;
                    rrMedian = GetMedian(rrBuf, sBufLen);
                    sbCount = rrMedian + (rrMedian >> 1);
                    qrsDelay = count -= sbLoc;
                    qrsDelay += 60;
                    rsetCount = initMax = initBlank = sbPeak = 0;
                    sPos++;
                    rrPos++;
                    thresh = nMedian + (int)((long)th * (sMedian - nMedian) >> 9);
                }
                // Each 200-sample stretch stores its largest delayed peak in rsetBuf. Accepted
                // beats reset both counters, so eight windows in a row, 1600 samples without a
                // beat, trigger a reset. The signal ring is reloaded from those maxima, the noise
                // ring is cleared and the initial medians are restored.
                if (++initBlank == rrMedian_init)
                {
                    rsetBuf[rsetCount] = initMax;
                    initBlank = initMax = 0;
                    rsetCount++;
                    if (rsetCount == sBufLen)
                    {
                        for (int i = 0; i < sBufLen; i++)
                        {
                            sBuf[i] = rsetBuf[i];
                            nBuf[i] = 0;
                        }
                        sMedian = GetMedian(rsetBuf, sBufLen);
                        nMedian = nMedian_init;
                        rrMedian = rrMedian_init;
                        sbCount = sbCount_init;
                        thresh = nMedian + (int)((long)th * (sMedian - nMedian) >> 9);
                        sbPeak = rsetCount = initMax = initBlank = 0;
                    }
                }
                // initMax is updated after the window check, so a peak on a window's last sample
                // counts toward the next window.
                if (newPeak > initMax)
                    initMax = newPeak;
                if (qrsDelay > 0)
                {
                    float temp_p = 0.5f;
                    QRSDetector.QRSInfoExt qrsInfo = new QRSDetector.QRSInfoExt();
                    // t is the peak in the merged function. Onset and end are where the function
                    // falls below half the peak, searched at most 22 samples each way. The
                    // crossing is interpolated linearly between the two samples around it; if no
                    // crossing is found within 22 samples, the limit itself is used.
                    int t = pos - qrsDelay;
                    int t_ref_lim = (int)(temp_p * funcBuf[t & mask]);
                    int t_begin = t;
                    while (funcBuf[t_begin & mask] > t_ref_lim && t_begin > t - 22)
                        t_begin--;
                    int t_end = t;
                    while (funcBuf[t_end & mask] > t_ref_lim && t_end < t + 22)
                        t_end++;
                    // A parabola through t-1, t and t+1 refines the peak time. Each time subtracts
                    // length plus a further 25 samples, then multiplies by 0.005 seconds per
                    // sample.
                    qrsInfo.RefPoint = ((double)t + 0.5 * (funcBuf[t - 1 & mask] - funcBuf[t + 1 & mask]) / (funcBuf[t - 1 & mask] - 2 * funcBuf[t & mask] + funcBuf[t + 1 & mask]) - length - 25.0) * 0.005;
                    qrsInfo.Begin = t_begin > t - 22 ? (t_begin + (double)(t_ref_lim - funcBuf[t_begin & mask]) / (funcBuf[t_begin + 1 & mask] - funcBuf[t_begin & mask]) - length - 25.0) * 0.005 : (t_begin - length - 25.0) * 0.005;
                    qrsInfo.End = t_end < t + 22 ? (t_end - 1 + (double)(t_ref_lim - funcBuf[t_end - 1 & mask]) / (funcBuf[t_end & mask] - funcBuf[t_end - 1 & mask]) - length - 25.0) * 0.005 : (t_end - length - 25.0) * 0.005;
                    // Natural log of the latest RR over the median RR. For example, 150 against
                    // 200 gives about -0.288; the value is negative for early beats.
                    double prem = Math.Log((double)rrBuf[rrPos - 1 & sBufMask] / rrMedian);
                    morphParams = GetMorphParams(t, t_begin, t_end, pWeights);
                    qrsInfo.MorphParams = morphParams;
                    if (IsWide(qrsInfo, prem, morphParams))
                    {
                        qrsInfo.IsWide = true;
                        qrsInfo.Type = MelraVex.Common.QRSType.V;
                    }
                    else
                    {
                        qrsInfo.IsWide = false;
                        qrsInfo.Type = MelraVex.Common.QRSType.N;
                    }
                    qrsInfo.IsExtrasystole = false;
                    // The R wave is sought in the given channel's sigBuf. The reference level is
                    // the mean of the first and last quarter of the QRS samples.
                    if (rWaveChannelIndex >= 0)
                    {
                        List<int> r_candidates = new List<int>();
                        List<double> r_scores = new List<double>();
                        int[] sigBuf = singleChannelDetectors[rWaveChannelIndex].sigBuf;
                        double meanAmpref = 0.0;
                        // For example, t_begin 90 and t_end 110 give 21 samples, and refCount
                        // becomes 5.
                        int refCount = (int)((t_end - t_begin + 1) * 0.25 + 0.5);
                        if (refCount < 1)
                            refCount = 1;
                        for (int i = 0; i < refCount; i++)
                            meanAmpref += (sigBuf[(t_begin + i) & mask] + sigBuf[(t_end - i) & mask]);
                        meanAmpref /= 2 * refCount;
                        // With n = 3, a candidate must also hold against the samples two away. It
                        // must not exceed (for a minimum) or fall below (for a maximum) the
                        // samples on its left, and must be strictly beyond those on its right.
                        int n = 3;
                        bool found = true;
                        int q, q_lim;
                        // The forward search covers 60% of the distance from t to the end and
                        // stops at the first minimum below or maximum above the reference. The
                        // score is the distance from the reference.
                        for (q = t, q_lim = (int)(t + (t_end - t) * 0.6 + 0.5); q < q_lim && found; q++)
                        {
                            double ampL = sigBuf[q & mask], Sr;
                            if (ampL <= sigBuf[(q - 1) & mask] && ampL < sigBuf[(q + 1) & mask] && ampL < meanAmpref)
                            {
                                bool b = true;
                                int i;
                                for (i = 2; i < n && b; i++)
                                    b = ampL <= sigBuf[(q - i) & mask] && ampL < sigBuf[(q + i) & mask];
                                if (b)
                                {
                                    Sr = meanAmpref - ampL;
                                    r_candidates.Add(q);
                                    r_scores.Add(Sr);
                                    found = false;
                                }
                            }
                            else if (ampL >= sigBuf[(q - 1) & mask] && ampL > sigBuf[(q + 1) & mask] && ampL > meanAmpref)
                            {
                                bool b = true;
                                int i;
                                for (i = 2; i < n && b; i++)
                                    b = ampL >= sigBuf[(q - i) & mask] && ampL > sigBuf[(q + i) & mask];
                                if (b)
                                {
                                    Sr = ampL - meanAmpref;
                                    r_candidates.Add(q);
                                    r_scores.Add(Sr);
                                    found = false;
                                }
                            }
                        }
                        found = true;
                        // The backward search mirrors the forward one, from t-1 over 60% of the
                        // distance toward the onset. This yields at most one candidate per side.
                        for (q = t - 1, q_lim = (int)(t + (t_begin - t) * 0.6 + 0.5); q > q_lim && found; q--)
                        {
                            double ampL = sigBuf[q & mask], Sr;
                            if (ampL <= sigBuf[(q - 1) & mask] && ampL < sigBuf[(q + 1) & mask] && ampL < meanAmpref)
                            {
                                bool b = true;
                                int i;
                                for (i = 2; i < n && b; i++)
                                    b = ampL <= sigBuf[(q - i) & mask] && ampL < sigBuf[(q + i) & mask];
                                if (b)
                                {
                                    Sr = meanAmpref - ampL;
                                    r_candidates.Add(q);
                                    r_scores.Add(Sr);
                                    found = false;
                                }
                            }
                            else if (ampL >= sigBuf[(q - 1) & mask] && ampL > sigBuf[(q + 1) & mask] && ampL > meanAmpref)
                            {
                                bool b = true;
                                int i;
                                for (i = 2; i < n && b; i++)
                                    b = ampL >= sigBuf[(q - i) & mask] && ampL > sigBuf[(q + i) & mask];
                                if (b)
                                {
                                    Sr = ampL - meanAmpref;
                                    r_candidates.Add(q);
                                    r_scores.Add(Sr);
                                    found = false;
                                }
                            }
                        }
                        switch (r_candidates.Count)
                        {
                            case 2:
                                for (int j = 0; j < 2; j++)
                                {
                                    int r_dist = r_candidates[j] - t;
                                    double r_score = r_scores[j] * 0.25;
                                    // Each of the last three stored beats whose R offset,
                                    // converted back to samples by ×200, lies within 3 samples of
                                    // this candidate's offset adds a quarter of the base score.
                                    // Positions before the start of the list count as offset 0.
                                    for (int k = qrsList.Count - 1; k >= qrsList.Count - 3; k--)
                                    {
                                        double tempDist = k >= 0 ? (qrsList[k].RWave - qrsList[k].RefPoint) * 200.0 : 0.0;
                                        tempDist -= r_dist;
                                        if (tempDist < 0.0)
                                            tempDist = -tempDist;
                                        if (tempDist < 3.0)
                                            r_scores[j] += r_score;
                                    }
                                }
                                // On a tie, the backward candidate wins; its position is then
                                // refined with the same parabola used for RefPoint.
                                int p = r_scores[0] > r_scores[1] ? r_candidates[0] : r_candidates[1];
                                qrsInfo.RWave = ((double)p + 0.5 * (sigBuf[(p - 1) & mask] - sigBuf[(p + 1) & mask]) / (sigBuf[(p - 1) & mask] - 2 * sigBuf[p & mask] + sigBuf[(p + 1) & mask]) - length - 25.0) * 0.005;
                                break;
                            case 1:
                                p = r_candidates[0];
                                qrsInfo.RWave = ((double)p + 0.5 * (sigBuf[(p - 1) & mask] - sigBuf[(p + 1) & mask]) / (sigBuf[(p - 1) & mask] - 2 * sigBuf[p & mask] + sigBuf[(p + 1) & mask]) - length - 25.0) * 0.005;
                                break;
                            // With no candidate, the R wave falls back to the reference point.
                            default:
                                qrsInfo.RWave = qrsInfo.RefPoint;
                                break;
                        }
                    }
                    else
                        qrsInfo.RWave = qrsInfo.RefPoint;
                    // The reported copy is rescaled to the real sampling rate and shifted by
                    // timeShift.
                    QRSDetector.QRSInfoExt qrsInfo1 = new QRSDetector.QRSInfoExt();
                    qrsInfo1.Begin = qrsInfo.Begin * tempMul + timeShift;
                    qrsInfo1.End = qrsInfo.End * tempMul + timeShift;
                    qrsInfo1.RefPoint = qrsInfo.RefPoint * tempMul + timeShift;
                    qrsInfo1.RWave = qrsInfo.RWave * tempMul + timeShift;
                    qrsInfo1.MorphParams = qrsInfo.MorphParams;
                    qrsInfo1.IsExtrasystole = qrsInfo.IsExtrasystole;
                    qrsInfo1.IsWide = qrsInfo.IsWide;
                    qrsInfo1.Type = qrsInfo.Type;
                    // The unscaled beat goes into qrsList, so the offsets compared above stay in
                    // samples of the 200-based grid.
                    qrsList.Add(qrsInfo);
                    res.Add(qrsInfo1);
                    onNewQRSEvent(qrsInfo1);
                }
                // Stored 60 samples behind pos, aligned with the delayed peak it was compared
                // against.
                thrBuf[(pos - 60) & mask] = thresh;
                prevValue = xh;
                pos++;
            }
            return res;
        }
    }
}
