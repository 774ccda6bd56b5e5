// Stand-in for the Android host: Microcharts, a plain line chart drawn with SkiaSharp.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public enum LineMode
    {
        None,
        Spline,
        Straight
    }

    public enum PointMode
    {
        None,
        Circle,
        Square
    }

    public class ChartEntry
    {
        public ChartEntry(float? value)
        {
            Value = value;
        }

        public float? Value { get; }

        public SKColor Color { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        private float? maxValue;
        private float? minValue;

        public IEnumerable<ChartEntry> Entries { get; set; } = new List<ChartEntry>();

        public float Margin { get; set; } = 20;

        public bool IsAnimated { get; set; } = true;

        public float LabelTextSize { get; set; } = 16;

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public float MaxValue
        {
            get { return maxValue ?? (Entries.Any(e => e.Value.HasValue) ? Entries.Max(e => e.Value ?? float.MinValue) : 0); }
            set { maxValue = value; }
        }

        public float MinValue
        {
            get { return minValue ?? (Entries.Any(e => e.Value.HasValue) ? Entries.Min(e => e.Value ?? float.MaxValue) : 0); }
            set { minValue = value; }
        }

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        public abstract void DrawContent(SKCanvas canvas, int width, int height);
    }

    public abstract class PointChart : Chart
    {
        public PointMode PointMode { get; set; } = PointMode.Circle;
    }

    public class LineChart : PointChart
    {
        public LineMode LineMode { get; set; } = LineMode.Spline;

        public float LineSize { get; set; } = 3;

        public byte LineAreaAlpha { get; set; } = 32;

        /// <summary>
        /// Draws only straight segments, each colored by its right-hand entry, unless LineMode is
        /// None; Microcharts' LineChart also draws splines, points, labels, the area fill and
        /// animation, so PointMode, LineAreaAlpha, LabelTextSize and IsAnimated have no effect in
        /// this stub.
        /// </summary>
        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            ChartEntry[] entries = Entries.Where(e => e.Value.HasValue).ToArray();
            if (entries.Length < 2 || LineMode == LineMode.None)
            {
                return;
            }
            float range = MaxValue - MinValue;
            if (range <= 0)
            {
                range = 1;
            }
            float step = (width - 2 * Margin) / (entries.Length - 1);
            using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = LineSize, IsAntialias = true })
            {
                for (int i = 1; i < entries.Length; i++)
                {
                    paint.Color = entries[i].Color;
                    float y0 = height - Margin - (entries[i - 1].Value.Value - MinValue) / range * (height - 2 * Margin);
                    float y1 = height - Margin - (entries[i].Value.Value - MinValue) / range * (height - 2 * Margin);
                    canvas.DrawLine(Margin + (i - 1) * step, y0, Margin + i * step, y1, paint);
                }
            }
        }
    }
}
