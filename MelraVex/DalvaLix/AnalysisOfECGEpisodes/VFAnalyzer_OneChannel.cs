/*
 * Finds sample intervals on one channel with sustained regular oscillation. Each Analyze call
 * updates extremums at a 100 ms scale, then passes over those added since the last call. F0 marks
 * regular alternating runs, F1 marks F0 extremums whose half-wave matches a synthetic ramp, and F2
 * marks extremums near lopsided or tiny swings. A last pass merges F1-without-F2 extremums, padded
 * by 3 s on each side, into intervals. extremumIndex and lastEndPoint carry progress between
 * calls.
 */
using MelraVex.MathLib.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class VFAnalyzer_OneChannel
    {
        [Flags]
        public enum FlagEnum: byte
        {
            F0 = 0x01,
            F1 = 0x02,
            F2 = 0x04
        }

        private Rational samplingRate;
        private CyclicBuffer<float> signal;
        private ExtremumAnalyzer_Float extremumAnalyzer;
        private CyclicBuffer<Extremum<long, float>> extremums;
        private CyclicBuffer<FlagEnum> flags;
        private int maxTemplateLength;
        private float[][] templates;
        int dt;
        int gapThr;

        long extremumIndex = 0;
        long lastEndPoint = 0;

        public double Time => signal.Position / (double)samplingRate;

        public long LastEnd => lastEndPoint;

        public long MinNextBegin { get; private set; }

        public VFAnalyzer_OneChannel(CyclicBuffer<float> signal, Rational samplingRate)
        {
            
            this.samplingRate = samplingRate;
            this.signal = signal;
            // 100 ms in samples, the extremum analyzer's scale; 25 at 250 Hz.
            int rexLength = (int)(0.100 * (double)samplingRate + 0.5);
            int volume = CyclicBuffer<byte>.GetOrder(signal.Length / rexLength);
            extremums = new CyclicBuffer<Extremum<long, float>>(volume);
            extremumAnalyzer = new ExtremumAnalyzer_Float(signal, extremums, rexLength);
            flags = new CyclicBuffer<FlagEnum>(volume);

            // At 250 Hz: 63 samples for 250 ms, 1 for 5 ms and 750 for 3 s. templates is indexed
            // by wave length, so it needs maxTemplateLength + 1 slots.
            maxTemplateLength = (int)(0.250 * (double)samplingRate + 0.5);
            dt = (int)(0.005 * (double)samplingRate + 0.5);
            templates = new float[maxTemplateLength + 1][];
            gapThr = (int)((double)samplingRate * 3.0 + 0.5);
            
            
            MinNextBegin = signal.Position - gapThr;
        }

        public List<Interval<long>> Analyze()
        {
            var result = new List<Interval<long>>();
            // Seconds from lastEndPoint to the signal position; beyond 2 s the extremum analyzer
            // skips instead of analyzing.
            double silence = Time - LastEnd / (double)samplingRate;

            if (silence > 2)
            {
                extremumAnalyzer.Skip();
            }
            else
            {
                extremumAnalyzer.Analyze();
            }

            long p1 = extremums.Position;

            // F0 flag
            int dt = 5;
            int dt2 = dt * 2;
            long processorOffset_Flag0 = extremumIndex;
            for (long index = processorOffset_Flag0; index < p1; index++)
            {
                flags[index] = 0;

                if (index < dt2) continue;

                if (extremums[index].Type != ExtremumTypeEnum.Max) continue;

                // A Max qualifies only if the extremum ten places back is within 2 s and the five
                // Min/Max pairs before it alternate strictly.
                if (extremums[index].Time - extremums[index - dt2].Time > 2 * samplingRate) continue;

                bool found = true;
                var list1 = new List<double>();
                var list2 = new List<double>();
                var list3 = new List<float>();
                for (int j = 0; j < dt && found; j++)
                {
                    int dji2 = j * 2;
                    found = extremums[index - dji2 - 1].Type == ExtremumTypeEnum.Min && extremums[index - dji2 - 2].Type == ExtremumTypeEnum.Max;
                    // list1 holds Min-to-Max half-periods and list2 Max-to-Min half-periods, in
                    // seconds; list3 holds swing sizes.
                    list1.Add((extremums[index - dji2].Time - extremums[index - dji2 - 1].Time) / (double)samplingRate);
                    list2.Add((extremums[index - dji2 - 1].Time - extremums[index - dji2 - 2].Time) / (double)samplingRate);
                    float x = extremums[index - dji2].Value - extremums[index - dji2 - 1].Value;
                    if (x < 0) x = -x;
                    list3.Add(x);
                    x = extremums[index - dji2 - 1].Value - extremums[index - dji2 - 2].Value;
                    if (x < 0) x = -x;
                    list3.Add(x);
                }
                if (!found) continue;

                var min = list1.Min();
                var max = list1.Max();
                var min2 = list2.Min();
                var max2 = list2.Max();
                var k = min / max;
                var k2 = min2 / max2;
                var k3 = Math.Min(k, k2);
                // Each kind of half-period may vary at most 2:1; half-periods from 0.10 to 0.18 s
                // give 0.56 and pass.
                if (k3 < 0.5) continue;
                var tMin = list3.Min();
                var tMax = list3.Max();

                // Marks the ten extremums before index, not index itself.
                for (int j = 1; j <= dt2; j++) flags[index - j] |= FlagEnum.F0;

            }

            // F1 flag
            long processorOffset_Flag1 = extremumIndex - dt2;
            // Starts ten back because this call's F0 pass marks up to ten extremums before each
            // new one; index + 1 must exist.
            for (long index = processorOffset_Flag1; index < p1 - dt2; index++)
            {
                if (index < 0 || !flags[index].HasFlag(FlagEnum.F0)) continue;

                long p1b = extremums[index].Time;
                long p1e = extremums[index + 1].Time;
                int L = (int)(p1e - p1b) + 1;
                // A wave must be at least 2 samples and longer than the 5 ms step, up to 250 ms
                // long. This also keeps index L inside templates.
                if (L < 2 || L <= this.dt || L > maxTemplateLength) continue;

                var wave = new float[L];
                signal.Read(p1b, wave, 0, L);
                SimilarityAnalysis.Normalize(wave);

                // Ratio of the 5 ms slopes at the two ends of the wave, folded to at least 1;
                // above 5 the wave is too lopsided.
                var speed1 = wave[this.dt] - wave[0];
                var speed2 = wave[L - 1] - wave[L - 1 - this.dt];
                var speed = speed1 / speed2;
                if (speed < 1) speed = 1 / speed;
                if (speed > 5) continue;

                var template = templates[L];
                if (template == null)
                {
                    template = new float[L];
                    for (int j = 0; j < L; j++)
                    {
                        // Piecewise-linear odd ramp over t from -2 to 2, slope 3 for |t| < 1 and 2
                        // beyond; for L = 5 it is -5, -3, 0, 3, 5 before normalizing. Built once
                        // per length and cached.
                        float t = ((float)j / (float)(L - 1) - 0.5f) * 4;
                        float t2 = t < 0 ? -t : t;
                        float x = t2 < 1 ? 3 * t2 : 3 + 2 * (t2 - 1);
                        template[j] = t < 0 ? -x : x;
                    }
                    SimilarityAnalysis.Normalize(template);
                    templates[L] = template;
                }

                var corr = SimilarityAnalysis.GetCorrelationOfNormalizedVectors(template, wave);
                // The template rises, so a wave starting at a Max must fall to match, and its
                // correlation is negated.
                if (extremums[index].Type == ExtremumTypeEnum.Max) corr = -corr;

                if (corr < 0.85) continue;

                flags[index] |= FlagEnum.F1;
            }

            // F2 flag
            dt = 5;
            long processorOffset_Flag2 = extremumIndex - dt;
            for (long index = processorOffset_Flag2; index < p1 - dt; index++)
            {
                if (index < 2) continue;

                float v1 = extremums[index - 2].Value - extremums[index - 1].Value;
                if (v1 < 0) v1 = -v1;
                float v2 = extremums[index].Value - extremums[index - 1].Value;
                if (v2 < 0) v2 = -v2;

                // v1 and v2 are the swings into and out of extremum index - 1; if either is under
                // 0.0003 or one exceeds twice the other, extremums index - 5 to index + 4 get F2.
                bool lowThr = (v1 < 0.0003) || (v2 < 0.0003) || (v1 > 2 * v2) || (v2 > 2 * v1);
                if (!lowThr) continue;

                for (long j = index - dt; j < index + dt; j++) if (j >= 0) flags[j] |= FlagEnum.F2;
            }

            // Stage 4
            long beginIndex = lastEndPoint;
            for (long index = extremumIndex - dt2; index < p1 - dt2; index++)
            {
                var flag = flags[index];
                if (extremums[index] != null)
                {
                    // MinNextBegin trails the scanned extremum by 3 s but is not set below
                    // lastEndPoint.
                    MinNextBegin = extremums[index].Time - gapThr;
                    if (MinNextBegin < lastEndPoint) MinNextBegin = lastEndPoint;
                }

                if (flag.HasFlag(FlagEnum.F1) && !flag.HasFlag(FlagEnum.F2))
                {
                    // A qualifying extremum covers 3 s before it to 3 s after the next extremum;
                    // at 250 Hz, extremums at 10000 and 10020 give 9250 to 10770. A span starting
                    // at or before the current end extends it; otherwise the finished span is
                    // emitted and a new one begins.
                    var t = extremums[index].Time - gapThr;
                    var t2 = extremums[index + 1].Time + gapThr;
                    if (t <= lastEndPoint)
                    {
                        lastEndPoint = t2;
                        continue;
                    }

                    if (beginIndex >= 0 && beginIndex < lastEndPoint)
                    {
                        result.Add(new Interval<long>(beginIndex, lastEndPoint));
                        MinNextBegin = lastEndPoint;
                    }
                    beginIndex = t;
                    lastEndPoint = t2;
                }
            }

            // The span still open after the loop is emitted now.
            if (beginIndex >= 0 && beginIndex < lastEndPoint)
            {
                result.Add(new Interval<long>(beginIndex, lastEndPoint));
                MinNextBegin = lastEndPoint;
            }

            extremumIndex = p1;
            flags.Position = extremumIndex;
            // lastEndPoint moves to the newest extremum's time, which the next call uses for
            // silence and as beginIndex.
            if (extremums.Position > 0) lastEndPoint = extremums[extremums.Position - 1].Time;
            return result;
        }
    }
}
