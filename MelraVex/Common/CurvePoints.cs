using System.Collections.Generic;

namespace MelraVex.Common
{
    /// <summary>
    /// Time marks of a recording, kept in time order. A mark belongs to one list at a time:
    /// adding it to another list takes it out of the first.
    /// </summary>
    public class CurvePoints
    {
        /// <summary>
        /// A mark at Time seconds with a name.
        /// </summary>
        public class Point
        {
            public double Time { get; }
            public string Name { get; }
            internal CurvePoints Owner;

            public Point(double time, string name)
            {
                Time = time;
                Name = name;
            }
        }

        private readonly List<Point> points = new List<Point>();

        public int Count
        {
            get { return points.Count; }
        }

        public Point this[int index]
        {
            get { return points[index]; }
        }

        /// <summary>
        /// With sort false the mark is appended at the end, so the caller must add marks in time
        /// order.
        /// </summary>
        public void Add(Point point, bool sort)
        {
            point.Owner?.points.Remove(point);
            point.Owner = this;
            if (sort)
            {
                int i = points.Count;
                while (i > 0 && points[i - 1].Time > point.Time)
                    i--;
                points.Insert(i, point);
            }
            else
                points.Add(point);
        }
    }
}
