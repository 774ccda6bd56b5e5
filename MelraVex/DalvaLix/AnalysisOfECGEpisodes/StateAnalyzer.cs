/*
 * Keeps a time-ordered list of states, each holding one flag per episode kind, valid from its time
 * until the next state. Borders are added one at a time and set a kind's flag from their state
 * onward. The active kind with the lowest index dominates, and GetBorders turns changes of the
 * dominant kind into begin and end borders.
 */
using System;
using System.Collections.Generic;
using MelraVex.MathLib.Common;

using MelraVex.MathLib.AlgorithmsAndDataStructures;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Состояние, начинающееся в заданный момент времени
    /// </summary>
    public class IntervalState
    {
        /// <summary>
        /// Время (начало)
        /// </summary>
        public double Time { get; }
        /// <summary>
        /// Состояние
        /// </summary>
        public bool[] State { get; }
        /// <summary>
        /// Индекс первого активного вида (-1, если активных нет)
        /// </summary>
        public int Kind
        {
            // Lower indices take precedence; for example, kinds 1 and 3 both active give 1.
            get
            {
                int dimension = State.Length;
                for (int i = 0; i < dimension; i++)
                    if (State[i]) return i;
                return -1;
            }
        }

        /// <summary>
        /// The array is stored, not copied, and StateAnalyzer changes it in place.
        /// </summary>
        public IntervalState(double time, bool[] state)
        {
            Time = time;
            State = state;
        }
    }

    public class StateAnalyzer
    {
        double tolerance;
        int dimension;
        OrderedList<double, IntervalState> state = new OrderedList<double, IntervalState>(x => x.Time);
        public IReadOnlyOrderedList<double, IntervalState> State => state;

        /// <param name="dimension">Количество различимых видов</param>
        public StateAnalyzer(int dimension, double tolerance = 0.01)
        {
            this.dimension = dimension;
            this.tolerance = tolerance;
        }

        /// <summary>
        /// Sets the flag on the state at index and on every later state. A border therefore holds
        /// for its kind through the end of the timeline until a later border of that kind, added
        /// afterwards, changes it.
        /// </summary>
        void AddBorder(int index, int kind, bool isBegin)
        {
            int count = state.Count;
            for (int i = index; i < count; i++)
                state[i].State[kind] = isBegin;
        }

        int GetKind(int index) => index < 0 ? -1 : state[index].Kind; 

        /// <summary>
        /// A border within tolerance of an existing state joins it, preferring the earlier state on
        /// a tie; otherwise a new state is inserted with the flags in effect just before. With
        /// states at 10.00 and 10.03, a border at 10.005 joins 10.00, one at 10.025 joins 10.03,
        /// and one at 10.015 creates a new state.
        /// </summary>
        public void AddBorder(double time, int kind, bool isBegin)
        {
            int indexBefore = state.CountOfLessOrEqual(time);
            int count = state.Count;
            double deltaAfter = (indexBefore < count) ? state[indexBefore].Time - time : double.MaxValue;
            int indexOld = indexBefore - 1;
            double deltaBefore = (indexOld >= 0) ? time - state[indexOld].Time : double.MaxValue;
            if (deltaBefore <= tolerance && deltaBefore <= deltaAfter)
            {
                AddBorder(indexOld, kind, isBegin);
            }
            else if(deltaAfter <= tolerance && deltaAfter < deltaBefore)
            {
                AddBorder(indexBefore, kind, isBegin);
            }
            else
            {
                // The flags are cloned so that later edits to this state do not also change the
                // state before it.
                bool[] newState = (indexOld >= 0) ? (bool[])state[indexOld].State.Clone() : new bool[dimension];
                state.Add(new IntervalState(time, newState));
                AddBorder(indexBefore, kind, isBegin);
            }
        }

        /// <summary>
        /// Starts at the state in effect at interval.Begin and stops before the first state at or
        /// after interval.End. The first state always yields a Begin for its dominant kind, plus an
        /// End of prevArrhIndex when that differs. Later states yield output only where the
        /// dominant kind changes, as an End and a Begin at the same time, and kind -1 gets no
        /// border.
        /// </summary>
        public List<Tuple<double, int, bool>> GetBorders(IInterval<double> interval, int prevArrhIndex)
        {
            double analyzableBegin = interval.Begin;
            double analyzableEnd = interval.End;
            var result = new List<Tuple<double, int, bool>>();
            int indexFirst = state.CountOfLessOrEqual(analyzableBegin) - 1;
            if (indexFirst < 0) indexFirst = 0;
            int count = state.Count;
            int prevIndex = prevArrhIndex;

            for (int i = indexFirst; i < count; i++)
            {
                double time = state[i].Time;
                if (time >= analyzableEnd) break;
                
                int nowIndex = GetKind(i);
                if (i == indexFirst)
                {
                    if (prevIndex != nowIndex && prevIndex >= 0) result.Add(Tuple.Create(time, prevIndex, false));
                    if (nowIndex >= 0) result.Add(Tuple.Create(time, nowIndex, true));
                }
                else
                {
                    if (prevIndex == nowIndex) continue;
                    if (prevIndex >= 0) result.Add(Tuple.Create(time, prevIndex, false));
                    if (nowIndex >= 0) result.Add(Tuple.Create(time, nowIndex, true));
                }
                prevIndex = nowIndex;
            }
            return result;
        }
    }
}
