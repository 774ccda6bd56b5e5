/*
 * Base type for drawing a curve's title on an Android canvas.
 */
namespace ECGSmartTrainer.Curves
{
    public abstract class CurveTitleDrawer
    {
        public abstract void DrawTitle(Android.Graphics.Canvas canvas, IBaseCurve curve, int isoLine);
    }
}
