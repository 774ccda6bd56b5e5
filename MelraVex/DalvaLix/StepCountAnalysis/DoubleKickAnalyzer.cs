/*
 * Detects a double kick from a stream of accelerometer samples. Each sample after the first is
 * marked 1 when its rise on Z beats the X and Y changes and exceeds a threshold. Marks are kept in
 * a sliding buffer covering the event window. On each new mark, the buffer is scanned, and if its
 * first and last marks span more than the minimum window, an event is raised with the absolute
 * start time. The buffer is then emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraVex.DalvaLix.StepCountAnalysis
{
    public delegate void OnDoubleKickEventHandler(object sender, DoubleKickEventArgs args);

    public class DoubleKickEventArgs : EventArgs
    {
        public float BeginTimestamp { get; private set; }
        public float Duration { get; private set; }

        public DoubleKickEventArgs(float beginTimestamp, float duration)
        {
            this.BeginTimestamp = beginTimestamp;
            this.Duration = duration;
        }

        public override string ToString()
        {
            return String.Format("BeginTimestamp:{0}; Duration:{1}", BeginTimestamp, Duration);
        }
    }

    public class DoubleKickAnalyzer
    {
        public event OnDoubleKickEventHandler OnDoubleKick;

        public float SamplingFrequency { get; private set; }
        /// <summary>
        /// Always 0 or 1 after the first sample.
        /// </summary>
        public float CurrentValue { get; private set; }

        private float prevAccX, prevAccY, prevAccZ;
        /// <summary>
        /// Counts every sample, including the first one, which only primes the previous values.
        /// </summary>
        private int count;
        private LinkedList<float> buffer;
        private int bufferSize;
        private float threshold;
        private float minEventTimeWindow;

        public DoubleKickAnalyzer(float samplingRate, float threshold = 0.5f, float eventTimeWindow = 0.5f, float minEventTimeWindow = 0.1f)
        {
            SamplingFrequency = samplingRate;
            buffer = new LinkedList<float>();
            // For example, 50 Hz × 0.5 s gives 25 samples. If the product rounds to 0, the first
            // UpdateBuffer call reaches RemoveFirst on an empty list, which throws
            // InvalidOperationException.
            bufferSize = Convert.ToInt32(Math.Round(samplingRate * eventTimeWindow));
            this.threshold = threshold;
            this.minEventTimeWindow = minEventTimeWindow;
        }

        /// <summary>
        /// Keeps at most bufferSize newest values, dropping the oldest once the buffer is full, so
        /// index 0 is the oldest retained sample.
        /// </summary>
        private void UpdateBuffer()
        {
            if (buffer.Count < bufferSize)
            {
                buffer.AddLast(CurrentValue);
                return;
            }

            buffer.RemoveFirst();
            buffer.AddLast(CurrentValue);
        }

        /// <summary>
        /// Runs only when the newest value is a mark, so the last marked index is always the final
        /// buffer slot. For example, at 50 Hz, marks at indexes 3 and 10 span 7/50 = 0.14 s, which
        /// exceeds 0.1 and fires. Marks 4 samples apart span 0.08 s and do not fire.
        /// </summary>
        private void CheckDoubleKick()
        {
            var positioveValuesIndexes = new List<int>();
             
            int i = 0;
            foreach (var val in buffer)
            {
                if (val > 0)
                    positioveValuesIndexes.Add(i);
                i++;
            }

            if (positioveValuesIndexes.Count < 2) return;

            var beginTimestamp = positioveValuesIndexes[0] / SamplingFrequency;
            var endTimestamp = positioveValuesIndexes.Last() / SamplingFrequency;
            var duration = endTimestamp - beginTimestamp;

            if (duration > minEventTimeWindow)
            {
                // Gives the absolute time of the first marked sample; the buffer ends at the current
                // sample, so its start is count - buffer.Count + 1.
                var correctedBeginTimestamp = (count - buffer.Count + 1 + positioveValuesIndexes[0]) / SamplingFrequency;
                // When count is 100 at this point, the buffer holds 25 values and the first mark
                // is at index 3, the start is sample 79, which is 1.58 s at 50 Hz.
                OnDoubleKick?.Invoke(this, new DoubleKickEventArgs(correctedBeginTimestamp, duration));
                // Emptying the buffer stops the same marks from taking part in a second event.
                buffer.Clear();
            }
        }

        /// <summary>
        /// For example, with a Z step from 1.0 to 1.7 and X and Y changing by 0.1 and 0.2, Z
        /// dominates with 0.7 &gt; 0.5, giving 1. A fall of the same size gives 0 because the
        /// signed Z difference is negative.
        /// </summary>
        private void CalcCurrentValue(float accX, float accY, float accZ)
        {
            float x = Math.Abs(accX - prevAccX);
            float y = Math.Abs(accY - prevAccY);
            float z = Math.Abs(accZ - prevAccZ);
            
            CurrentValue = (((z > x) && (z > y) && (accZ - prevAccZ > threshold)) ? 1 : 0);
        }

        public void AppendPackage(float accX, float accY, float accZ)
        {
            // The first sample has no previous value to compare with, so it only stores the
            // previous values.
            if (count > 0)
            {
                CalcCurrentValue(accX, accY, accZ);
                UpdateBuffer();

                if (CurrentValue > 0)
                    CheckDoubleKick();
            }

            prevAccX = accX;
            prevAccY = accY;
            prevAccZ = accZ;

            count++;
        }
    }
}
