/*
 * Holds one block of received samples per channel, with optional curve points, a sync value, an
 * offset and a time. Add merges a later block onto this one channel by channel.
 */
using MelraVex.Common;
using System;

namespace ECGSmartTrainer
{
    public class ReceiveDataArgs : EventArgs
    {
        public float[][] Data;
        public CurvePoints Points;
        public int SyncValue;
        public double DataOffset;
        public DateTime Time;

        public ReceiveDataArgs() { }
        public ReceiveDataArgs(float[][] data, CurvePoints points, int syncValue)
        {
            this.Data = data;
            this.Points = points;
            this.SyncValue = syncValue;
        }

        /// <summary>
        /// Appends e's samples to the end of each channel. e.Data must have at least as many
        /// channels as this.Data, and nothing is merged when this.Data is null. A channel that is
        /// null here takes e's array by reference.
        /// </summary>
        public void Add(ReceiveDataArgs e)
        {
            if (this.Data != null)
            {
                for (int i = 0; i < this.Data.Length; i++)
                {
                    if (e.Data[i] != null)
                    {
                        if (this.Data[i] == null)
                            this.Data[i] = e.Data[i];
                        else
                        {
                            // Example: 100 existing samples plus 50 new give 150, and the new ones
                            // are copied starting at index 100.
                            int arraySize = this.Data[i].Length + e.Data[i].Length;
                            Array.Resize<float>(ref this.Data[i], arraySize);
                            Array.Copy(e.Data[i], 0, this.Data[i], arraySize - e.Data[i].Length, e.Data[i].Length);
                        }
                    }
                }
            }
            if (e.Points != null)
            {
                if (this.Points == null)
                    this.Points = e.Points;
                else
                    while (e.Points.Count > 0)
                        this.Points.Add(e.Points[0], false);
            }
        }

        /// <summary>
        /// Throws IndexOutOfRangeException if hardwareChannel is outside Data.
        /// </summary>
        public bool DataExists(int hardwareChannel)
        {
            return Data != null && Data[hardwareChannel] != null;
        }
    }
}
