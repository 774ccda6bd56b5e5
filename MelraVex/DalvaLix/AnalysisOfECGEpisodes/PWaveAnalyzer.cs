/*
 * Finds wave boundaries for the newest beat in a shared QRS list and fills its P-wave bounds. Each
 * Analyse call handles only the last QRS, so it must run once per appended beat. A multi-lead
 * detector run around the R peak sets the QRS bounds, T end and raw P bounds, and the raw P wave
 * is then offered to a tracker of similar P waves. Once a template has enough matches, P waves are
 * found by template matching between the previous T end and the QRS. Otherwise, a raw P wave with
 * enough matches is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;
using MelraVex.ECG;
using MelraVex.ECG.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class PWaveAnalyzer
    {
        #region Fields

        List<CyclicBuffer<float>> signal;
        double samplingRate;
        IReadOnlyList<QRSEventArgs> qrsList;
        int countOfLeads;
        QRSAnalyzer qrsAnalyzer;

        #endregion

        private int pWaveHistoryLength = 50;
        List<PWaveTemplate> pWaveTemplates_Raw = new List<PWaveTemplate>();
        List<PWaveTemplate> pWaveTemplates = new List<PWaveTemplate>();

        SimilarPWaveAnalyzer similarPWaveAnalyzer;

        void Analyze_PWave()
        {
            int tolerance = (int)(0.2 * samplingRate + 0.5);

            if (similarPWaveAnalyzer == null)
                similarPWaveAnalyzer = new SimilarPWaveAnalyzer(signal, samplingRate);

            bool intervalIsGood = false;
            bool isRawOk = false;
            int qrsListLength = qrsList.Count;
            IInterval<double> rawBounds = new Interval<double>(0, 0);
            if (qrsListLength == 0) return;
            QRSEventArgs qrs = qrsList[qrsListLength - 1];

            if (qrs.PBounds_Raw != null)
            {
                rawBounds = qrs.PBounds_Raw;
                isRawOk = true;

                double begin = rawBounds.Begin, end = rawBounds.End, qrsBegin = qrs.QRSBounds.Begin;
                double segmentLength = end - begin, segmentInterval = qrsBegin - end;
                // A raw P wave is offered as a template only if it lasts 0.07–0.2 s and ends at
                // least 0.02 s before the QRS onset.
                intervalIsGood = (0.07 <= segmentLength) && (segmentLength <= 0.2) && (segmentInterval >= 0.02);
            }
            
            // When no best template has five similar matches, the raw bounds are used only if the
            // template returned for this beat's raw P wave has at least three.
            var pWaveTemplate_Raw = intervalIsGood ? similarPWaveAnalyzer.AddPWave(rawBounds) : null;
            var pWaveTemplate = similarPWaveAnalyzer.BestPWave;
            if ((pWaveTemplate != null) && (pWaveTemplate.CountOfSimilar >= 5))
            {
                // The search window starts 0.05 s after the previous beat's T end, but no earlier
                // than 2 s before the QRS onset, and runs up to the QRS onset. For example, T end
                // 9.40 s and QRS onset 10.00 s give 9.45–10.00 s, which is 275 samples at 500 Hz.
                double pWaveBegin = (qrsListLength >= 2) ? qrsList[qrsListLength - 2].TEnd + 0.05 : 0.0;
                double qrsBegin = qrs.QRSBounds.Begin;
                if (pWaveBegin < qrsBegin - 2.0) pWaveBegin = qrsBegin - 2.0;
                long analyzableBegin = (int)(pWaveBegin * samplingRate + 0.5);
                long analyzableEnd = (int)(qrsBegin * samplingRate + 0.5);
                int readCount = (int)(analyzableEnd - analyzableBegin);
                // Samples are read from the template's own lead, and matching needs a window
                // longer than the template.
                if (readCount > pWaveTemplate.Length)
                {
                    float[] analyzable = new float[readCount];
                    signal[pWaveTemplate.ChannelIndex].Read(analyzableBegin, analyzable, 0, readCount);
                    var peaks = SimilarityAnalysis.GetSimilarityPeaks(pWaveTemplate.Vector, analyzable, new Interval<int>(0, readCount), 0.73);
                    Tuple<int, double> lastPeak = null;
                    // Peaks are taken in the order returned. A peak within tolerance of the last
                    // kept one replaces it if it scores at least as high; otherwise it is skipped.
                    foreach (var peak in peaks)
                    {
                        bool replacesLast = false;
                        if (lastPeak != null && peak.Item1 - lastPeak.Item1 < tolerance)
                        {
                            if (peak.Item2 < lastPeak.Item2) continue;
                            else replacesLast = true;
                        }
                        double pBegin = peak.Item1 / samplingRate;
                        double pInterval = pWaveTemplate.Length / samplingRate;
                        double timeBegin = pWaveBegin + pBegin, timeEnd = timeBegin + pInterval;
                        double intervalPRS = qrs.QRSBounds.Begin - timeBegin;
                        // A peak whose onset lies outside 0.07–0.2 s before the QRS onset is kept
                        // only with a score of at least 0.8.
                        if ((0.07 > intervalPRS) || (intervalPRS > 0.2))
                            if (peak.Item2 < 0.8) continue;
                        if (replacesLast) qrs.PBounds.RemoveAt(qrs.PBounds.Count - 1);
                        qrs.PBounds.Add(new Interval<double>(timeBegin, timeEnd));
                        lastPeak = peak;
                    }
                }
            }
            else if ((pWaveTemplate_Raw != null) && (pWaveTemplate_Raw.CountOfSimilar >= 3))
                qrs.PBounds.Add(qrs.PBounds_Raw);
        }

        private void Analyze_Waves()
        {
            // The detector sees 0.7 s on each side of the R peak, which is delta samples (701 at
            // 500 Hz). Its times are relative to the window start, so they are converted to
            // absolute seconds through qrsTime and deltaTime, and negative values are treated as
            // missing.
            int tolerance = (int)(0.7 * samplingRate + 0.5);
            int tolerance2 = (int)(0.7 * samplingRate + 0.5);
            int delta = tolerance + tolerance2 + 1;
            double deltaTime = (double)tolerance / samplingRate;

            if (qrsList.Count == 0) return;
            QRSEventArgs qrs = qrsList[qrsList.Count - 1];

            double qrsTime = qrs.Time;
            int peak = (int)(qrsTime * samplingRate + 0.5);
            int begin = peak - tolerance;
            float[][] signals = new float[countOfLeads][];
            for (int i = 0; i < countOfLeads; i++)
            {
                var signal_local = new float[delta];
                signal[i].Read(begin, signal_local, 0, delta);
                signals[i] = signal_local;
            }
            // The P search stops at the previous beat's T end.
            double previousTEnd = (qrsList.Count >= 2) ? qrsList[qrsList.Count - 2].TEnd - (qrsTime - deltaTime) : 0.0;
            var parameters = qrsAnalyzer.Detect(signals, QRSMarkersSyncType.All, true, false, true, true, -1, -1, -1, -1, -1, deltaTime, previousTEnd);
            
            Interval<double> PBounds_Raw = null;
            if ((parameters[0].PB >= 0) && (parameters[0].PE >= 0))
            {
                double beginRaw = parameters[0].PB + qrsTime - deltaTime;
                double endRaw = parameters[0].PE + qrsTime - deltaTime;
                PBounds_Raw = new Interval<double>(beginRaw, endRaw);
            }
            qrs.PBounds_Raw = PBounds_Raw;

            // Without detected QRS bounds, the QRS is taken as ±0.05 s around the R peak. T end
            // comes from the detector only when QRS bounds were found; otherwise it is set 0.1 s
            // after the QRS end.
            Interval<double> QRSBounds = new Interval<double>(qrsTime - 0.05, qrsTime + 0.05);
            double TEnd = QRSBounds.End + 0.1;
            if ((parameters[0].QRSB >= 0) && (parameters[0].QRSE >= 0))
            {
                double beginBounds = parameters[0].QRSB + qrsTime - deltaTime;
                double endBounds = parameters[0].QRSE + qrsTime - deltaTime;
                QRSBounds = new Interval<double>(beginBounds, endBounds);
                TEnd = endBounds + 0.1;
                if (parameters[0].TE >= 0)
                    TEnd = parameters[0].TE + qrsTime - deltaTime;
            }
            qrs.QRSBounds = QRSBounds;
            qrs.TEnd = TEnd;

            Analyze_PWave();
        }

        public PWaveAnalyzer(IReadOnlyList<CyclicBuffer<float>> signal, double samplingRate, IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.signal = new List<CyclicBuffer<float>>(signal);
            this.samplingRate = samplingRate;
            this.qrsList = qrsList;
            // All leads are marked active for the detector.
            countOfLeads = signal.Count();
            bool[] leadsActive = new bool[countOfLeads];
            for (int i = 0; i < countOfLeads; i++) leadsActive[i] = true;
            qrsAnalyzer = new QRSAnalyzer((float)samplingRate, leadsActive, 500f, 1f, 1f, null, 50f);
        }

        #region System

        public void Analyse()
        {
            Analyze_Waves();
        }

        #endregion System
    }
}
