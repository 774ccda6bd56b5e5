/*
 * Keeps a sampled signal in a float array with its frequency, units and name. In linear mode
 * dataLength counts the filled samples, and writes append until the array is full. In round-buffer
 * mode, reads and writes wrap past the array end, and dataLength becomes the next write position.
 * One constructor copies the given samples. The other preallocates an empty, zeroed buffer for a
 * given duration. Marker points are collected only by linear writes, so round mode should be
 * chosen before writing.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using MelraVex.Common;

namespace ECGSmartTrainer.Curves
{
    public class MemoryCurve : IBaseCurve
    {
        private CurveUnits units;
        private float frequency;

        public CurveUnits GetUnits() => units;

        public int GetBufferLength() => data.Length;

        private bool roundBuffer;

        public bool GetRoundBuffer() => roundBuffer;
        public void SetRoundBuffer(bool value) => roundBuffer = value;

        private int dataLength;
        /// <summary>
        /// Длина сигнала в отсчётах
        /// </summary>
        public int GetLength() => dataLength;
        /// <summary>
        /// Changes only the counted length; the backing array keeps its size.
        /// </summary>
        public void SetLength(int value)
        {
            if (dataLength != value)
            {
                dataLength = value;
            }
        }

        /// <summary>
        /// Example: 500 samples at 250 Hz gives 2.0 seconds.
        /// </summary>
        public double GetDuration() => (double)dataLength / frequency;

        /// <summary>
        /// Stays -1 until SetHardwareChannel is called.
        /// </summary>
        private int hardwareChannel = -1;
        public int GetHardwareChannel() => hardwareChannel;
        public void SetHardwareChannel(int value) => hardwareChannel = value;

        protected float[] data;
        private string name;

        public MemoryCurve(float[] data, CurveUnits units, float frequency, string name)
        {
            SetVars(units, frequency);
            if (data != null)
            {
                dataLength = data.Length;


            }
            else
            {
                dataLength = 0;

            }
            this.data = new float[dataLength];
            if (dataLength > 0) Array.Copy(data, 0, this.data, 0, dataLength);
            
            this.name = name;
        }

        /// <summary>
        /// Конструктор пустой кривой с фиксированной длиной
        /// </summary>
        /// <param name="duration">Фиксированная длина кривой в секундах</param>
        /// <param name="units"></param>
        /// <param name="frequency"></param>
        /// <param name="name"></param>
        public MemoryCurve(double duration, CurveUnits units, float frequency, string name)
        {
            SetVars(units, frequency);

            // Capacity is duration times frequency, truncated; for example, 2.5 s at 250 Hz gives
            // 625 samples.
            dataLength = (int)(duration * frequency);
            data = new float[dataLength];
            Array.Fill(data, 0.0f);

            this.name = name;
            // The curve starts empty, so the first Write(buffer, points) fills from index 0.
            dataLength = 0;
            roundBuffer = false;
        }

        private void SetVars(CurveUnits units, float frequency)
        {
            points = new List<CurvePoint>();
            this.units = units;
            this.frequency = frequency;
        }

        public int Read(ref float[] buffer, int index, int count)
        {
            try
            {
                // Round mode wraps and ignores dataLength. With an array of 10, index 8 and count
                // 5, two samples come from 8..9 and three from 0..2.
                if (roundBuffer)
                {
                    if (count > (data.Length - index))
                    {
                        Array.Copy(data, index, buffer, 0, data.Length - index);
                        Array.Copy(data, 0, buffer, data.Length - index, count - (data.Length - index));
                    }
                    else
                    {
                        Array.Copy(data, index, buffer, 0, count);
                    }
                }
                else
                {
                    // Linear mode clamps to the filled part. With dataLength 100, index 90 and
                    // count 20, ten samples are copied and 10 is returned.
                    if (index >= dataLength)
                    {
                        return 0;
                    }

                    if (count > (dataLength - index))
                        count = dataLength - index;

                    // When the target is too small, nothing is copied and 0 is returned after the
                    // exception is logged.
                    if (buffer.Length < count)
                        throw new Java.Nio.BufferOverflowException();

                    Array.Copy(data, index, buffer, 0, count);
                }
            }
            catch(Java.Nio.BufferOverflowException e)
            {
                Console.WriteLine(e.Message);
                count = 0;
            }

            return count;
        }

        public int Write(float[] buffer, int index, CurvePoint[] points)
        {
            int nextIndex = index + buffer.Length;
            int count = buffer.Length;

            // With an array of 10, index 7 and 5 samples, three go to 7..9, two go to 0..1, and
            // dataLength becomes 2. Points are not stored in this mode.
            if (roundBuffer)
            {
                if (nextIndex >= data.Length)
                {
                    Array.Copy(buffer, 0, data, index, data.Length - index);
                    Array.Copy(buffer, data.Length - index, data, 0, count - (data.Length - index));

                    dataLength = count - (data.Length - index);
                }
                else
                {
                    Array.Copy(buffer, 0, data, index, count);

                    dataLength = index + count;
                }
                return count;
            }
            else
            {              
                // Writes stop at capacity. With an array of 10 and index 7, only 3 of 5 samples
                // are kept, and 3 is returned.
                if (nextIndex >= data.Length)
                {
                    count = data.Length - index;
                }

                Array.Copy(buffer, 0, data, index, count);

                // Taken before dataLength is updated, this is the time of the previous end. For
                // example, 500 samples at 250 Hz gives 2.0, and each point is cloned with that
                // value.
                double newDurationSec = (double)dataLength / frequency;
                dataLength = index + count;

                if (points != null)
                {
                    foreach (var point in points)
                    {
                        this.points.Add(point.Clone(newDurationSec));
                    }
                }
                return count;
            }           
        }

        /// <summary>
        /// Appends at the current end of the signal.
        /// </summary>
        public int Write(float[] buffer, CurvePoint[] points)
        {
            return Write(buffer, dataLength, points);
        }

        private List<CurvePoint> points;

        public string GetName() => name;

        public float GetFrequency() => frequency;
    }
}
