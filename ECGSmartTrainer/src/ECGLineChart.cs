/*
 * Extends a Microcharts line chart by drawing reference lines, heart rate bounds and their band
 * before the base chart draws the rate line. CastHRDataToChartEntry turns heart rate samples into
 * colored entries. ToY maps a value to a pixel row from the chart's MinValue, MaxValue and Margin.
 */
using System.Collections.Generic;
using Microcharts;
using SkiaSharp;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Heart rate chart: the rate line over horizontal reference lines (e.g. 60, 100, 140) and the
    /// training's lower and upper heart rate bounds, the band between them lightly filled.
    /// </summary>
    public class ECGLineChart : LineChart
    {
        public int UpperHRBound { get; set; }
        public int LowerHRBound { get; set; }
        public int[] ReferenceValues { get; set; } = new int[0];
        public SKColor BoundaryLinesColor { get; set; } = SKColors.LightGray;
        public SKColor RangeTextColor { get; set; } = SKColors.Gray;

        /// <summary>
        /// One entry per heart rate value from startTime seconds on. With colorByRange a value
        /// above upperBound gets highColor, below lowerBound lowColor, otherwise normalColor;
        /// without it every entry gets normalColor.
        /// </summary>
        public static List<ChartEntry> CastHRDataToChartEntry(HRData data, SKColor highColor, SKColor lowColor, SKColor normalColor,
            int upperBound, int lowerBound, bool colorByRange, int startTime = 0)
        {
            List<ChartEntry> entries = new List<ChartEntry>();
            // Both lists are walked only up to the shorter one, so a length mismatch drops the
            // extra values instead of throwing.
            for (int i = 0; i < data.hrValues.Count && i < data.timeValues.Count; i++)
            {
                // Entries carry no time, so skipped samples just shift later values left;
                // startTime 10 drops every sample before 10 s.
                if (data.timeValues[i] < startTime)
                    continue;
                double hr = data.hrValues[i];
                SKColor color = normalColor;
                if (colorByRange)
                {
                    if (hr > upperBound)
                        color = highColor;
                    else if (hr < lowerBound)
                        color = lowColor;
                }
                entries.Add(new ChartEntry((float)hr) { Color = color });
            }
            return entries;
        }

        /// <summary>
        /// Higher values map to smaller y because canvas y grows downward. For example, with
        /// MinValue 40, MaxValue 180, height 300 and Margin 20, the value 110 gives 300 - 20 - 0.5
        /// * 260 = 150. A flat range is treated as 1 to avoid dividing by zero.
        /// </summary>
        private float ToY(float value, int height)
        {
            float range = MaxValue - MinValue;
            if (range <= 0)
                range = 1;
            return height - Margin - (value - MinValue) / range * (height - 2 * Margin);
        }

        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            using (SKPaint line = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1, Color = BoundaryLinesColor, IsAntialias = true })
            using (SKPaint text = new SKPaint { Color = RangeTextColor, TextSize = LabelTextSize, IsAntialias = true })
            {
                // The band is filled only when both bounds are set and ordered, so ToY(Upper) lies
                // above ToY(Lower) and the rectangle height is positive.
                if (LowerHRBound > 0 && UpperHRBound > LowerHRBound)
                {
                    using (SKPaint band = new SKPaint { Style = SKPaintStyle.Fill, Color = BoundaryLinesColor.WithAlpha(LineAreaAlpha) })
                    {
                        canvas.DrawRect(SKRect.Create(Margin, ToY(UpperHRBound, height), width - 2 * Margin,
                            ToY(LowerHRBound, height) - ToY(UpperHRBound, height)), band);
                    }
                }

                foreach (int value in ReferenceValues)
                {
                    float y = ToY(value, height);
                    canvas.DrawLine(Margin, y, width - Margin, y, line);
                    canvas.DrawText(value.ToString(), Margin, y - 2, text);
                }

                foreach (int bound in new int[] { LowerHRBound, UpperHRBound })
                {
                    if (bound <= 0)
                        continue;
                    float y = ToY(bound, height);
                    canvas.DrawLine(Margin, y, width - Margin, y, line);
                    // Bound labels are measured and right-aligned at the right margin, while
                    // reference labels sit at the left margin; both are raised 2 px above their
                    // line.
                    canvas.DrawText(bound.ToString(), width - Margin - text.MeasureText(bound.ToString()), y - 2, text);
                }
            }
            // Drawn last, so the heart rate line is painted over the band and the guide lines.
            base.DrawContent(canvas, width, height);
        }
    }
}
