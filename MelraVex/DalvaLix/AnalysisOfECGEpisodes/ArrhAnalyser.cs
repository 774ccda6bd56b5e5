using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;
using MelraVex.MathLib.Resampling;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class ArrhAnalyser
    {
        #region Fields

        private ExtrasystoleAnalyzer extrAnalyzer;

        private IAnalyzer vfAnalyzer;
        private IAnalyzer vtAnalyzer;
        private IAnalyzer afAnalyzer;
        private IAnalyzer svtAnalyzer;
        private IAnalyzer saAnalyzer;
        private IAnalyzer sabAnalyzer;
        private IAnalyzer avbAnalyzer;
        private IAnalyzer bradAnalyzer;

        private IAnalyzer avbIAnalyzer;
        private IAnalyzer lowHRAnalyzer;

        private SimpleAnalyzerWrapper avbIAnalyzerWrapper;
        private SimpleAnalyzerWrapper lowHRAnalyzerWrapper;

        /// <summary>
        /// The order must match types. A position here is the kind index in StateAnalyzer and the
        /// slot in endDelays and rawLastBorders, and the lower position takes precedence.
        /// </summary>
        private IAnalyzer[] analyzers;

        private ECGEpisodeTypeEnum[] types =
        {
            ECGEpisodeTypeEnum.VF,
            ECGEpisodeTypeEnum.VTach,
            ECGEpisodeTypeEnum.AF,
            ECGEpisodeTypeEnum.SVTach,
            ECGEpisodeTypeEnum.SinusArrest,
            ECGEpisodeTypeEnum.SABlock,
            ECGEpisodeTypeEnum.AVBlock,
            ECGEpisodeTypeEnum.Brad
        };

        private double[] beginDelays =
        {
            5.0, 5.0, 5.0, 5.0, 5.0, 5.0, 5.0, 5.0, 5.0, 5.0
        };

        /// <summary>
        /// Seconds an open analyzer may go without extending its episode, measured from LastEnd to
        /// its Time, before it counts as closed; indexed by analyzer position.
        /// </summary>
        private double[] endDelays =
        {
            6.0, 6.0, 6.0, 6.0, 6.0, 6.0, 6.0, 6.0, 6.0, 6.0
        };

        /// <summary>
        /// Border times closer than this, in seconds, are treated as the same moment.
        /// </summary>
        double tolerance = 0.01;

        private StateAnalyzer stateAnalyzer;

        /// <summary>
        /// Holds the last raw border emitted for each analyzer position, kept across calls. It is
        /// used to drop a repeated End and to bound the analyzable interval.
        /// </summary>
        private ECGEpisodeEventArgs[] rawLastBorders = new ECGEpisodeEventArgs[10];
        /// <summary>
        /// Borders already returned to the caller; its last entry is where the next call resumes.
        /// </summary>
        private List<ECGEpisodeEventArgs> borders = new List<ECGEpisodeEventArgs>();

        private List<ECGEpisodeEventArgs> otherBorders = new List<ECGEpisodeEventArgs>();
        private List<QRSEventArgs> extrasystoleList = new List<QRSEventArgs>();
        /// <summary>
        /// Starts at MinValue so the first extrasystole always passes the 60 s spacing test.
        /// </summary>
        private double lastFrequentExtrasystoleTime = double.MinValue;

        #endregion

        public ArrhAnalyser(
            ExtrasystoleAnalyzer extrAnalyzer,
            IAnalyzer vfAnalyzer,
            IAnalyzer vtAnalyzer,
            IAnalyzer afAnalyzer,
            IAnalyzer svtAnalyzer,
            IAnalyzer saAnalyzer,
            IAnalyzer sabAnalyzer,
            IAnalyzer avbAnalyzer,
            IAnalyzer bradAnalyzer,
            IAnalyzer avbIAnalyzer,
            IAnalyzer lowHRAnalyzer
            )
        {
            this.extrAnalyzer = extrAnalyzer;

            this.vfAnalyzer = vfAnalyzer;
            this.vtAnalyzer = vtAnalyzer;
            this.afAnalyzer = afAnalyzer;
            this.svtAnalyzer = svtAnalyzer;
            this.saAnalyzer = saAnalyzer;
            this.sabAnalyzer = sabAnalyzer;
            this.avbAnalyzer = avbAnalyzer;
            this.bradAnalyzer = bradAnalyzer;

            this.avbIAnalyzer = avbIAnalyzer;
            this.lowHRAnalyzer = lowHRAnalyzer;

            analyzers = new IAnalyzer[]
            {
                vfAnalyzer,
                vtAnalyzer,
                afAnalyzer,
                svtAnalyzer,
                saAnalyzer,
                sabAnalyzer,
                avbAnalyzer,
                bradAnalyzer
            };

            stateAnalyzer = new StateAnalyzer(analyzers.Length);

            // The two wrappers report through events, and their handlers collect borders into
            // otherBorders, which Analyze drains on every call.
            avbIAnalyzerWrapper = new SimpleAnalyzerWrapper(ECGEpisodeTypeEnum.AVBlockI, avbIAnalyzer, 5.0, tolerance);
            avbIAnalyzerWrapper.ECGEpisode += (object sender, ECGEpisodeEventArgs args) => otherBorders.Add(args);
            lowHRAnalyzerWrapper = new SimpleAnalyzerWrapper(ECGEpisodeTypeEnum.LowHR, lowHRAnalyzer, 20.0, tolerance);
            lowHRAnalyzerWrapper.ECGEpisode += (object sender, ECGEpisodeEventArgs args) => otherBorders.Add(args);
        }

        #region Private

        #region Utility

        /// <summary>
        /// An analyzer counts as open only while its flag is set and its last extension is within
        /// endDelays of its current time. For example, LastEnd 100 s with Time 105 s stays open,
        /// but Time 107 s does not. A null LastEnd counts as closed.
        /// </summary>
        bool IsOpen(int analyzerIndex)
        {
            IAnalyzer a = analyzers[analyzerIndex];
            double lastEnd = a.LastEnd ?? double.MinValue;
            return a.IsOpen && (lastEnd + endDelays[analyzerIndex] >= a.Time);
        }

        /// <summary>
        /// Returns -1 for types not listed in types, such as AVBlockI and LowHR.
        /// </summary>
        int GetIndex(ECGEpisodeTypeEnum type) => Array.IndexOf(types, type);

        #endregion

        /// <summary>
        /// Emits an End/Begin pair at each gap wider than tolerance, so touching intervals such as
        /// [10, 11] and [11, 12] form one episode. prevEnd starts at LastEnd as it was before this
        /// call's Analyze, so an episode continued from the previous call gets no new Begin.
        /// </summary>
        List<ECGEpisodeEventArgs> GetRawBorders(int analyzerIndex)
        {
            var result = new List<ECGEpisodeEventArgs>();
            IAnalyzer a = analyzers[analyzerIndex];
            ECGEpisodeTypeEnum type = types[analyzerIndex];

            double prevEnd = a.LastEnd ?? double.MinValue;
            foreach (var interval in a.Analyze())
            {
                if (prevEnd + tolerance < interval.Begin)
                {
                    result.Add(new ECGEpisodeEventArgs(prevEnd, ECGEpisodePointTypeEnum.End, type));
                    result.Add(new ECGEpisodeEventArgs(interval.Begin, ECGEpisodePointTypeEnum.Begin, type));
                }
                prevEnd = interval.End;
            }
            // Applies the same test as IsOpen, but against the end of the newest interval; an End
            // is emitted once the episode no longer counts as open.
            if (!(a.IsOpen && (prevEnd + endDelays[analyzerIndex] >= a.Time)))
                result.Add(new ECGEpisodeEventArgs(prevEnd, ECGEpisodePointTypeEnum.End, type));

            // With no new intervals and a closed analyzer, the End above repeats the previous
            // call's End at the same LastEnd. This check drops it, leaving the list empty and
            // rawLastBorders unchanged.
            if (result.Count == 0) return result;
            ECGEpisodeEventArgs lastBorder = rawLastBorders[analyzerIndex];
            if (lastBorder != null && 
                lastBorder.PointType == ECGEpisodePointTypeEnum.End &&
                Math.Abs(lastBorder.Time - result[0].Time) <= tolerance)
                result.RemoveAt(0);

            if (result.Count == 0) return result;
            rawLastBorders[analyzerIndex] = result[result.Count - 1];
            return result;
        }

        List<ECGEpisodeEventArgs> GetRawBorders()
        {
            var result = new List<ECGEpisodeEventArgs>();
            int analyzerCount = analyzers.Length;

            for (int i = 0; i < analyzerCount; i++)
                result.AddRange(GetRawBorders(i));

            // Borders from all analyzers enter the timeline in time order.
            result.Sort((x, y) => x.Time.CompareTo(y.Time));
            return result;
        }

        /// <summary>
        /// The interval begins at the last committed border, or 0 if there is none. prevArrhIndex
        /// is the kind of a last committed End, or -1 when the last border is a Begin or none
        /// exists.
        /// </summary>
        Interval<double> GetAnalyzableInterval(out int prevArrhIndex)
        {
            int lastIndex = borders.Count - 1;
            double analyzableBegin = 0.0;
            prevArrhIndex = -1;
            if (lastIndex >= 0)
            {
                var lastBorder = borders[lastIndex];
                analyzableBegin = lastBorder.Time;
            
                if (lastBorder.PointType == ECGEpisodePointTypeEnum.End)
                    prevArrhIndex = GetIndex(lastBorder.EpisodeType);
            }

            double analyzableEnd = analyzableBegin;
            foreach (ECGEpisodeEventArgs b in rawLastBorders)
                if (b != null && b.Time > analyzableEnd)
                    analyzableEnd = b.Time;
            // The end is the newest raw border of any analyzer. The extra 0.1 × tolerance keeps a
            // state at exactly that time inside, since GetBorders stops at the end.
            analyzableEnd += 0.1 * tolerance;

            int analyzerIndex = 0;
            // An open analyzer may still extend or end its episode, so the interval is cut at its
            // LastEnd. States from there on are left for a later call, which resumes from the last
            // committed border.
            foreach (IAnalyzer a in analyzers)
            {
                if (IsOpen(analyzerIndex))
                {
                    double aTimeLast = a.LastEnd ?? double.MaxValue;
                    if (aTimeLast < analyzableEnd) analyzableEnd = aTimeLast;
                }
                analyzerIndex++;
            }
            return new Interval<double>(analyzableBegin, analyzableEnd);
        }

        #endregion

        #region Frequent extrasystoles

        /// <summary>
        /// True when no timeline state precedes the time or no main episode is active at it.
        /// Extrasystoles inside an episode are therefore neither reported nor counted.
        /// </summary>
        bool CheckExtrasystole(double time)
        {
            int index = stateAnalyzer.State.CountOfLessOrEqual(time) - 1;
            return index < 0 || stateAnalyzer.State[index].Kind < 0;
        }

        /// <summary>
        /// Walks back from index while times stay within duration of the entry at index, counting
        /// that entry too. With times 0, 10, 20, 30, 40 and 50 s and duration 60 s, all six are in
        /// range.
        /// </summary>
        int CountOfExrasystoles(int index, double duration)
        {
            double timeBegin = extrasystoleList[index].Time - duration;
            int counter = 0;
            for (int i = index; i >= 0; i--)
            {
                double time = extrasystoleList[i].Time;
                if (time < timeBegin) break;
                if (CheckExtrasystole(time)) counter++;
            }
            return counter;
        }

        /// <summary>
        /// Examines only the newest entry, so it runs once per appended extrasystole. A frequent
        /// event needs at least 6 counted within 60 s and more than 60 s since the last frequent
        /// event. For example, with extrasystoles at 0–50 s every 10 s, the event fires at 50 s,
        /// and none can fire again until after 110 s.
        /// </summary>
        void ExrasystoleAnalysis()
        {
            int lastIndex = extrasystoleList.Count - 1;
            if (lastIndex < 0) return;

            QRSEventArgs args = extrasystoleList[lastIndex];
            if (!CheckExtrasystole(args.Time)) return;
            
            OnExtrasystoleEvent(args);

            if (lastFrequentExtrasystoleTime + 60.0 < args.Time)
            {
                if (CountOfExrasystoles(lastIndex, 60.0) >= 6)
                {
                    OnFrequentExtrasystoleEvent(args);
                    lastFrequentExtrasystoleTime = args.Time;
                }
            }
        }

        #endregion

        #region System functions

        /// <summary>
        /// Raw borders enter the timeline before extrasystoles are checked, so an extrasystole
        /// inside an episode found in this same call is suppressed.
        /// </summary>
        public List<ECGEpisodeEventArgs> Analyze()
        {
            // This local shadows the extrasystoleList field; its entries are appended to the field
            // one at a time below.
            var extrasystoleList = extrAnalyzer.Analyze();

            var rawBorders = GetRawBorders();
            foreach (var border in rawBorders)
                stateAnalyzer.AddBorder(border.Time, GetIndex(border.EpisodeType), border.PointType == ECGEpisodePointTypeEnum.Begin);

            int prevArrhIndex;
            Interval<double> analyzableInterval = GetAnalyzableInterval(out prevArrhIndex);

            // Each tuple is (time, kind index, isBegin), and the kind index is mapped back to an
            // episode type through types.
            var newBorders = stateAnalyzer.GetBorders(analyzableInterval, prevArrhIndex)
                .Select(x =>
                    new ECGEpisodeEventArgs(x.Item1, x.Item3 ? ECGEpisodePointTypeEnum.Begin : ECGEpisodePointTypeEnum.End, types[x.Item2])
                    )
                .ToList();

            if(newBorders.Count > 0)
            {
                // Joins new borders to committed ones. A Begin of the type already open is
                // dropped, and a Begin of another type first closes the open one at the same time.
                // A leading End, which GetBorders emits for prevArrhIndex, would repeat the
                // committed End and is dropped.
                if (borders.Count > 0)
                {
                    var lastBorder = borders[borders.Count - 1];
                    var firstNewBorder = newBorders[0];
                    if (lastBorder.PointType == ECGEpisodePointTypeEnum.Begin && firstNewBorder.PointType == ECGEpisodePointTypeEnum.Begin)
                    {
                        if (lastBorder.EpisodeType == firstNewBorder.EpisodeType)
                        {
                            newBorders.RemoveAt(0);
                        }
                        else
                        {
                            ECGEpisodeTypeEnum type = lastBorder.EpisodeType;
                            newBorders.Insert(0, new ECGEpisodeEventArgs(firstNewBorder.Time, ECGEpisodePointTypeEnum.End, type));
                        }
                    }
                    else if (lastBorder.PointType == ECGEpisodePointTypeEnum.End && firstNewBorder.PointType == ECGEpisodePointTypeEnum.End)
                    {
                        newBorders.RemoveAt(0);
                    }
                }
                borders.AddRange(newBorders);
            }

            foreach (QRSEventArgs args in extrasystoleList)
            {
                this.extrasystoleList.Add(args);
                ExrasystoleAnalysis();
            }

            // These wrappers run after the merge. Their borders go only into the returned list,
            // not into borders or the timeline, so they neither take precedence nor suppress
            // extrasystoles.
            avbIAnalyzerWrapper.Analyze();
            lowHRAnalyzerWrapper.Analyze();
            newBorders.AddRange(otherBorders);
            otherBorders.Clear();

            return newBorders;
        }

        #endregion

        #region Events

        public event EventHandler<QRSEventArgs> FrequentExtrasystoleEvent;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot invoke null; the same applies to ExtrasystoleEvent.
        /// </summary>
        protected void OnFrequentExtrasystoleEvent(QRSEventArgs args)
        {
            EventHandler<QRSEventArgs> handler = FrequentExtrasystoleEvent;
            if (handler != null) handler(this, args);
        }

        public event EventHandler<QRSEventArgs> ExtrasystoleEvent;
        protected void OnExtrasystoleEvent(QRSEventArgs args)
        {
            EventHandler<QRSEventArgs> handler = ExtrasystoleEvent;
            if (handler != null) handler(this, args);
        }

        #endregion Events
    }
}
