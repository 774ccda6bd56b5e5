/*
 * Collects the curves of one recording together with the markers placed on them, and routes blocks
 * of incoming samples to curves by hardware channel. Write pushes each channel's samples into the
 * matching curve. It then shifts the block's markers to where that block starts in the curve and
 * notifies the optional listener with the block's tick count.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Util;

namespace ECGSmartTrainer.Curves
{
    public class CurveSet
    {
        public interface IIncomingDataListener
        {
            void OnData(CurveSet curveSet, int ticks);
        }

        private List<IBaseCurve> items;
        private List<CurvePoint> points;
        public IIncomingDataListener incomingDataListener;

        public CurveSet()
        {
            this.items = new List<IBaseCurve>();
            this.points = new List<CurvePoint>();
        }

        public void Add(IBaseCurve curve)
        {
            this.items.Add(curve);
        }

        public int GetCount()
        {
            return this.items.Count;
        }

        public IBaseCurve GetCurve(int index)
        {
            return this.items[index];
        }

        public List<CurvePoint> GetPoints()
        {
            return this.points;
        }

        private IBaseCurve GetHardwareCurve(int hardwareChannel)
        {
            int i;
            // Linear search in which the first curve with the channel wins; null means no curve
            // uses that channel.
            for (i = 0; i < this.items.Count && this.items[i].GetHardwareChannel() != hardwareChannel; i++) { }
            if (i == this.items.Count) {
                return null;
            }
            return this.items[i];
        }

        public void Write(float[][] buf, CurvePoint[] points)
        {
            double startTime = 0.0;
            IBaseCurve curve;
            for (int j = 0; j < buf.Length; j++) {
                curve = this.GetHardwareCurve(j);
                if (curve != null) {
                    // This is read before curve.Write, so it is the time at which this block
                    // starts, e.g. 5000 samples at 500 give 10.0. With several channels the last
                    // matched one decides, and 0.0 remains if none matched.
                    startTime = ((double)curve.GetLength()) / ((double)curve.GetFrequency());
                    curve.Write(buf[j], null);
                }
            }
            if (points != null) {
                foreach (CurvePoint point in points) {
                    this.points.Add(point.Clone(startTime));
                }
            }
            if (this.incomingDataListener != null) {
                // buf[0] is read here, so buf needs at least one row whenever a listener is set.
                this.incomingDataListener.OnData(this, buf[0].Length);
            }
        }
    }
}
