/*
 * Counts steps from accelerometer data processed in packages of at least four samples. Single
 * samples are buffered until four arrive. Each package is reduced to the vector magnitude, passed
 * through the online filter kept for the counter's lifetime, and turned into 0/1 marks wherever
 * the filtered signal rises by at least the magnitude threshold over two samples. A run of marks
 * counts as a step if its length falls within the step bounds. A run cut off by the end of a
 * package continues into the next package. Accepted steps go into a bounded History, from which
 * the rhythm in steps per minute is recomputed. A pause event fires when no step has begun within
 * pauseTimeout.
 */
using System;
using System.Collections.Generic;

using MelraVex.MathLib.Filters;

namespace MelraVex.DalvaLix.StepCountAnalysis
{
    public class StepDetectedEventArgs : EventArgs
    {
        /// <summary>
        /// Rhythm is in steps per minute, Timestamp is the step's start in seconds, and Count is
        /// the total number of accepted steps.
        /// </summary>
        public readonly float Rhythm;
        public readonly float Timestamp;
        public readonly Int64 Count;

        public StepDetectedEventArgs(float rhythm, float timestamp, long count)
        {
            Rhythm = rhythm;
            Timestamp = timestamp;
            Count = count;
        }
    };

    /// <summary>
    /// Класс, который хранит информацию о шаге
    /// </summary>
    public class StepInfo
    {
        public float Duration;

        /// <summary>
        /// Таймштамп (в секундах) в котором накопилось step_event_duration значений аргумента времени
        /// </summary>
        public float BeginTimestamp { get; private set; }

        /// <summary>
        /// Инициализировать данные о шаге
        /// </summary>
        /// <param name="time_index">Текущий аргумент времени</param>
        /// <param name="stepEventDuration">Длительность шага в samples</param>
        /// <param name="frequency">Частота сбора данных</param>
        public StepInfo(long time_index, int stepEventDuration, float frequency)
        {
            // For example, timeIndex 500 with a 10-sample step at 50 Hz gives a start of 9.8 s and
            // a Duration of 0.2 s.
            BeginTimestamp = (time_index - stepEventDuration) / frequency;
            Duration = (time_index / frequency) - BeginTimestamp;
        }
    };

    /// <summary>
    /// Буфер истории шагов
    /// </summary>
    public class History : LinkedList<StepInfo>
    {
        protected int historyBufferSize;

        public History(int historyBufferSize)
        {
            // A size below 1 is raised to 1, so Append always keeps at least the newest step.
            this.historyBufferSize = historyBufferSize < 1 ? 1 : historyBufferSize;
        }

        /// <summary>
        /// Добавить новый шаг в историю
        /// </summary>
        /// <param name="elem">Это новый элемент, который нужно добавить в LinkedList колекцию</param>
        public void Append(StepInfo elem)
        {
            // Drops the oldest step when full, keeping at most historyBufferSize entries.
            if (Count >= historyBufferSize) RemoveFirst();
            AddLast(elem);
        }

        public StepInfo GetLast()
        {
            // Returns null when no step is recorded.
            return Count > 0 ? Last.Value : null;
        }
    }

    /// <summary>
    /// Класс - StepCounter
    /// </summary>
    public class StepCounter
    {
        public delegate void StepDetectionHandler(object sender, StepDetectedEventArgs args);

        public delegate void PauseHandler(object sender);

        public event StepDetectionHandler OnStepDetected;
        public event PauseHandler OnPauseDetected;

        /// <summary>
        /// These are static and shared; each counter keeps its own copy of the frequency and
        /// threshold taken at construction.
        /// </summary>
        protected static float minStepThreshold = 0.04f, maxStepThreshold = 0.38f, magnitudeTreshold, frequency, cutFreq;
        private float sampleFrequency, stepMagnitudeThreshold;
        /// <summary>
        /// The length in samples of the current run of marks. It persists between calls so a run
        /// split across packages is measured whole.
        /// </summary>
        protected int stepSamplesCnt;
        /// <summary>
        /// timeIndex is the number of samples processed so far; count is the number of accepted
        /// steps.
        /// </summary>
        protected long timeIndex, count;
        protected double[][] coefs;
        protected OnlineIIRFilter_Float irrOnline;

        protected float rhythmCalculateMaxTimeDuration;
        protected float pauseTimeout;


        protected History history;
        protected float rhythm;

        /// <summary>
        /// Writes the static cutoff, threshold and frequency. Each constructor call overwrites them
        /// for all instances before copying them.
        /// </summary>
        protected static void Init(SamplingFrequency frequency) {
            switch(frequency) {
                case SamplingFrequency._50Hz: {
                    cutFreq = 1.1f;
                    magnitudeTreshold = 0.006f;
                    break;
                }
                case SamplingFrequency._100Hz: {
                    cutFreq = 1.0f;
                    magnitudeTreshold = 0.002f;
                    break;
                }
                case SamplingFrequency._200Hz: {
                    cutFreq = 1.3f;
                    magnitudeTreshold = 0.0017f;
                    break;
                }
            }
            StepCounter.frequency = (int)frequency;
        }

        public StepCounter(
            SamplingFrequency frequency = SamplingFrequency._50Hz,
            float pauseTimeout = 3.0f,
            int historyBufferSize = 64,
            float rhythmLwndSize = 5.0f
        )
        {
            Init(frequency);
            sampleFrequency = StepCounter.frequency;
            stepMagnitudeThreshold = magnitudeTreshold;

            rhythm = 0.0f;
            count = 0;
            stepSamplesCnt = 0;
            timeIndex = 0;

            this.pauseTimeout = pauseTimeout;
            this.rhythmCalculateMaxTimeDuration = rhythmLwndSize;
            history = new History(historyBufferSize);

            // The coefficients use the static frequency and cutFreq just set by Init, so they
            // match this counter's rate.
            coefs = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.LP, 4, 1, StepCounter.frequency, cutFreq);
            irrOnline = new OnlineIIRFilter_Float(coefs);

            bufferAccX = new float[4];
            bufferAccY = new float[4];
            bufferAccZ = new float[4];
            bufferIndex = 0;
        }

        /// <summary>
        /// Both bounds are strict. At 50 Hz a 2-sample run (0.04 s) and a 19-sample run (0.38 s)
        /// are rejected, so only runs of 3 to 18 samples count.
        /// </summary>
        protected static bool CheckStepLength(float step_length, float min_step_thresh, float max_step_thresh) {
            return (step_length > min_step_thresh) && (step_length < max_step_thresh);
        }

        /// <summary>
        /// Returns one mark per input sample.
        /// </summary>
        protected float[] Filtering(float[] acc_x, float[] acc_y, float[] acc_z)
        {

            var size = acc_x.Length;
            var result = GetAccelerometerMagnitude(acc_x, acc_y, acc_z);

            var tmp = new float[size];

            irrOnline.DoFilter(result, tmp);

            var result2 = new float[size];
            //send bits array
            for (int i = 1; i < result2.Length - 1; ++i)
            {
                // For example, at 50 Hz, filtered values of 1.000 and 1.008 around sample i differ
                // by 0.008, which is not below 0.006, giving 1.
                result2[i] = ((tmp[i + 1] - tmp[i - 1]) < stepMagnitudeThreshold) ? 0 : 1;
            }
            // The central difference has no neighbours at the ends, so the edge marks copy the
            // adjacent interior ones. This is why at least 3 samples are needed.
            result2[0] = result2[1];
            result2[result2.Length - 1] = result2[result2.Length - 2];
            return result2;
        }

        /// <summary>
        /// Called with timeIndex at the first unmarked sample after the run, so the StepInfo start
        /// lands on the run's first sample.
        /// </summary>
        protected void PushStep()
        {
            //Adding a new step info to a history
            history.Append(new StepInfo(timeIndex, stepSamplesCnt, sampleFrequency));
            if (history.Count > 1)
            {
                //Calculate a rhythm
                var tail = history.Last;
                var stepBegin = tail.Value.BeginTimestamp;

                float lowerStepBound = 0.0f;
                int stepCount = 0;
                // Walks back from the newest step until the span from an older step's start
                // reaches the rhythm window. For example, steps every 0.5 s with a 5 s window stop
                // after 11 steps with a span of 5.0, giving 10 × 60 / 5 = 120 steps per minute.
                // With fewer steps, the walk ends at the oldest step and uses whatever span it
                // covers.
                while (tail != null)
                {
                    stepCount += 1;
                    if ((lowerStepBound = stepBegin - tail.Value.BeginTimestamp) >= rhythmCalculateMaxTimeDuration) break;
                    tail = tail.Previous;
                }

                //Update a rhythm
                rhythm = (stepCount - 1) * 60 / lowerStepBound;
            }

            count++;
            // The timestamp is the start of the step just added.
            if (OnStepDetected != null)  OnStepDetected(this, new StepDetectedEventArgs(rhythm, GetLastStepInfo().BeginTimestamp, count));
        }

        /// <summary>
        ///  Вычисление магнитуды вектора.
        /// </summary>
        public static float[] GetAccelerometerMagnitude(float[] acc_x, float[] acc_y, float[] acc_z)
        {
            float[] acc = new float[acc_x.Length];
            for (int i = 0; i < acc.Length; i++)
            {
                acc[i] = (float)Math.Sqrt(acc_x[i] * acc_x[i] + acc_y[i] * acc_y[i] + acc_z[i] * acc_z[i]);
            }
            return acc;
        }

        /// <summary>
        /// Packages must hold at least 4 samples and the three arrays must be the same length,
        /// otherwise an exception is thrown before any state changes.
        /// </summary>
        public void AppendPackage(float[] acc_x, float[] acc_y, float[]acc_z)
        {
            if (acc_x.Length < 4)
            {
                throw new FormatException("Sizes of acc_x[], acc_y[] and acc_z[] must be >= 4");
            }
            else if (acc_x.Length != acc_y.Length || acc_y.Length != acc_z.Length)
            {
                throw new ArgumentException("Sizes of containers is not mismatch. Must be acc_x.Length=acc_y.Length=acc_z.Length");
            }

            var fltr = Filtering(acc_x, acc_y, acc_z);

            for (var i = 0; i < fltr.Length; i++, timeIndex++)
            {
                // A run left open by the previous package ends here if this package starts with an
                // unmarked sample.
                if (stepSamplesCnt > 0)
                {
                    if (fltr[i] == 0)
                    {
                        // A step is accepted only if it lasts more than 0.04 s and less than 0.38
                        // s; a run of any other length is discarded.
                        if (CheckStepLength(stepSamplesCnt / sampleFrequency, minStepThreshold, maxStepThreshold))
                        {
                            PushStep();
                        }
                        stepSamplesCnt = 0;
                    }
                }

                if (fltr[i] > 0)
                {
                    // Advances both i and timeIndex inside the run, so the outer loop's own
                    // increments then move past the sample that ended the run.
                    while (i < fltr.Length)
                    {
                        if (fltr[i] == 0)
                            break;

                        stepSamplesCnt++;
                        timeIndex++;
                        i++;
                    }

                    // The run reached the package end, so it is left open with stepSamplesCnt
                    // kept. timeIndex has already been advanced for every counted sample.
                    if (i == fltr.Length)
                        break;  //Packet is ended but a step is not

                    if (CheckStepLength(stepSamplesCnt / sampleFrequency, minStepThreshold, maxStepThreshold))
                        PushStep();

                    stepSamplesCnt = 0;
                }
            }
            // This is checked only at the end of each package. For example, with the last step
            // beginning at 10 s and a 3 s timeout, the pause fires at the first package ending
            // after 13 s. Zeroing rhythm makes it fire once per pause, until a later step sets the
            // rhythm again.
            if (history.Count > 1)
            {
                if (((timeIndex / sampleFrequency) - history.Last.Value.BeginTimestamp) > pauseTimeout)
                {
                    if (rhythm > 0) 
                    {
                        rhythm = 0;
                        if (OnPauseDetected != null) OnPauseDetected(this);
                    }
                }
            }
        }

        private int bufferIndex;
        private float[] bufferAccX;
        private float[] bufferAccY;
        private float[] bufferAccZ;


        /// <summary>
        /// Samples are collected into fixed 4-element arrays and processed only when the fourth
        /// arrives. Until then they have no effect on the counts. The arrays are reused for each
        /// group of four.
        /// </summary>
        public void AppendPackage(float accX, float accY, float accZ)
        {
            bufferAccX[bufferIndex] = accX;
            bufferAccY[bufferIndex] = accY;
            bufferAccZ[bufferIndex] = accZ;
            bufferIndex++;

            if (bufferIndex == 4)
            {
                AppendPackage(bufferAccX, bufferAccY, bufferAccZ);
                bufferIndex = 0;
            }

        }


    /// <summary>
    /// The rhythm from the latest step, or 0 after a pause.
    /// </summary>
    public float GetRhythm() { return rhythm; }

        public StepInfo GetLastStepInfo()
        {
            return history.GetLast();
        }

        /// <summary>
        /// Returns the live History object, so later steps appear in it; DalnodexInertialAnalyzer
        /// reads its Last node.
        /// </summary>
        public History GetHistory()
        {
            return history;
        }
    }

}
