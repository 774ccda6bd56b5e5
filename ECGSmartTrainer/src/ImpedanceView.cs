/*
 * Draws a montage's electrode picture and a ring over each electrode point, with the ring's
 * colour, and optionally a number, taken from the latest impedance data. Setting Montage chooses
 * the background drawable, the point table and scalePoints, then requests a redraw. SetImpedances
 * and DrawNumericImpedances also request one. Draw fits the background into the padded view,
 * scales the canvas to match, and draws from whichever points and impedanceData are current. Until
 * Montage is set the point table is empty, so only the initial background appears.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Draws the electrode diagram for the current montage and colours each point by its impedance.
    /// </summary>
    public class ImpedanceView : View
    {
        #region enumerations

        public enum DeviceKind
        {
            NoDevice = 0,
            CR2 = 1,
            PS8EX = 2
        }

        #endregion

        #region drawing
        //bitmaps
        Drawable back;

        //paints
        Paint circlepaintOuterRed;
        Paint circlepaintOuterGreen;
        Paint circlepaintOuterYellow;
        Paint circlepaintOuterGrey;
        Paint circlepaintInner;
        /// <summary>
        /// The text paints reuse the ring colours, so a number matches its ring. There is no grey
        /// text paint because a grey ring is drawn without a number.
        /// </summary>
        Paint impedanceNumbersPaintGreen;
        Paint impedanceNumbersPaintRed;
        Paint impedanceNumbersPaintYellow;

        /// <summary>
        /// Both sizes are in point-table units. Draw multiplies them by scalePoints and divides by
        /// the canvas scale, so on screen they depend on scalePoints but not on the view's size.
        /// </summary>
        const float pointStrokeWidth = 3.6f;
        const float pointRadius = 8;
        (int, int, ECGElectrode)[] points = new (int, int, ECGElectrode)[] { };
        /// <summary>
        /// Converts point-table coordinates into pixels of the drawable's own intrinsic size, which
        /// are the units the canvas uses after Draw scales it.
        /// </summary>
        float scalePoints = 1;
        private DeviceKind device;

        (int, int, ECGElectrode)[] pointsCR2 = new (int, int, ECGElectrode)[]
            {
                //LL
                (108, 122, ECGElectrode.Br),
                //LA
                (163, 165, ECGElectrode.W),
                //RL
                (131, 122, ECGElectrode.B),
                //RA
                (110, 163, ECGElectrode.R),
                //GND
                (80, 207, ECGElectrode.G)
            };

        (int, int, ECGElectrode)[] pointsCR2_1_Lead = new (int, int, ECGElectrode)[]
        {
                //LL
                (108, 122, ECGElectrode.R),
                //LA
                (163, 165, ECGElectrode.W)
        };

        (int, int, ECGElectrode)[] pointsCR2_6_Lead = new (int, int, ECGElectrode)[]
        {
                //LA
                (290, 396, ECGElectrode.W),
                //V1
                (133, 214, ECGElectrode.Br),
                //RL
                (124, 222, ECGElectrode.R),
                //V2
                (314, 214, ECGElectrode.B),
                //RA GND
                (160, 396, ECGElectrode.G)
            };

        (int, int, ECGElectrode)[] pointsPS8 = new (int, int, ECGElectrode)[]
            {
                //LL=0,
                (74, 115, ECGElectrode.F),
                //LA=1,
                (171, 115, ECGElectrode.L),
                //RL=2,
                (158, 214, ECGElectrode.N),
                //RA=3,
                (85, 214, ECGElectrode.R),
                //V1R=4,
                (110, 160, ECGElectrode.C1),
                //V1=5,
                (129, 159, ECGElectrode.C2),
                //V2=6,
                (139, 167, ECGElectrode.C3),
                //V3=7,
                (149, 173, ECGElectrode.C4),
                //V4=8,
                (162, 175, ECGElectrode.C5),
                //V5=9
                (173, 176, ECGElectrode.C6)
            };

        (int, int, ECGElectrode)[] pointsPS8_6_Leads = new (int, int, ECGElectrode)[]
            {
                //LL=0,
                (74, 115, ECGElectrode.F),
                //LA=1,
                (171, 115, ECGElectrode.L),
                //RL=2,
                (158, 214, ECGElectrode.N),
                //RA=3,
                (85, 214, ECGElectrode.R)
            };

        (int, int, ECGElectrode)[] pointsWaistcoat = new (int, int, ECGElectrode)[]
        {
            //RL
            (160, 233, ECGElectrode.R),
            //LL
            (270, 330, ECGElectrode.W),
            //V1
            (258, 230, ECGElectrode.Br),
            //V2
            (245, 282, ECGElectrode.B),
            //RA GND
            (142, 330, ECGElectrode.G)
        };

        /// <summary>
        /// Design widths that the point tables were laid out against. The ratio to the drawable's
        /// IntrinsicWidth gives scalePoints.
        /// </summary>
        const float CR2drawableWidth = 232;
        const float CR2SixLeadsDrawableWidth = 440;
        /// <summary>
        /// Both PS8EX tables use this width. The six-lead table is the first four entries of the
        /// twelve-lead table at the same coordinates.
        /// </summary>
        const float PS8drawableWidth = 241;
        const float WaistcoatDrawableWidth = 414;
        #endregion

        /// <summary>
        /// Both constructors call Initialize, so the paints exist before the Montage setter or Draw
        /// uses them.
        /// </summary>
        public ImpedanceView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public ImpedanceView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }


        private void Initialize()
        {
            // Initial background shown before any montage is set. points stays empty, so no
            // circles are drawn yet.
            back = Context.GetDrawable(Resource.Drawable.electrodes_CR2);

            InitializeCirclePaint(out circlepaintOuterRed, Color.Rgb(251, 42, 42));
            InitializeCirclePaint(out circlepaintOuterGreen, Color.Rgb(42, 208, 139));
            InitializeCirclePaint(out circlepaintOuterYellow, Color.Rgb(250, 173, 20));
            // Grey is used only for the G ring in the case Draw handles through grProvodaNetu.
            InitializeCirclePaint(out circlepaintOuterGrey, Color.Rgb(178, 180, 182));
            // Filled white disc drawn under every ring. It is drawn alone when no impedance data
            // is set.
            circlepaintInner = new Paint() { Color = Color.White };
            circlepaintInner.SetStyle(Paint.Style.Fill);

            // These take their colour from the ring paints, so they must be created after the
            // three calls above.
            InitializeImpedanceNumbersPaint(out impedanceNumbersPaintGreen, circlepaintOuterGreen.Color);
            InitializeImpedanceNumbersPaint(out impedanceNumbersPaintRed, circlepaintOuterRed.Color);
            InitializeImpedanceNumbersPaint(out impedanceNumbersPaintYellow, circlepaintOuterYellow.Color);
        }

        private void InitializeCirclePaint(out Paint paint, Color color)
        {
            // Stroke style draws only the ring outline over the white fill. Draw later replaces
            // this StrokeWidth on every frame.
            paint = new Paint() { Color = color, StrokeWidth = pointStrokeWidth };
            paint.SetStyle(Paint.Style.Stroke);
        }

        private void InitializeImpedanceNumbersPaint(out Paint paint, Color color)
        {
            // Text size is in device pixels taken from dp, and Draw divides nothing out of it, so
            // the canvas scale also applies to the text.
            paint = new Paint() { Color = color, TextSize = DpToPx(14) };
            paint.SetStyle(Paint.Style.FillAndStroke);
            paint.SetTypeface(Android.Graphics.Typeface.SansSerif);
        }

        ECGMontages montage;
        public ECGMontages Montage
        {
            get
            {
                return montage;
            }
            set
            {
                // A value that matches no case leaves back, points and scalePoints as they were
                // and only requests a redraw.
                montage = value;
                switch (montage)
                {
                    case ECGMontages.CR2_2_Leads:
                        back = Context.GetDrawable(Resource.Drawable.electrodes_CR2);
                        points = pointsCR2;
                        // Example: a drawable 464 px wide against a design width of 232 gives
                        // scalePoints = 2.
                        scalePoints = back.IntrinsicWidth / CR2drawableWidth;
                        break;

                    case ECGMontages.CR2_1_Lead:
                        back = Context.GetDrawable(Resource.Drawable.electrodes_CR2_1lead);
                        points = pointsCR2_1_Lead;
                        // The one-lead table uses the two-lead coordinates and design width, but
                        // binds its first point to R instead of Br.
                        scalePoints = back.IntrinsicWidth / CR2drawableWidth;
                        break;

                    case ECGMontages.CR2_6_Leads:
                        back = Context.GetDrawable(Resource.Drawable.electrodes_CR2_6lead);
                        points = pointsCR2_6_Lead;
                        scalePoints = back.IntrinsicWidth / CR2SixLeadsDrawableWidth;
                        break;

                    case ECGMontages.PS8EX_12_Leads:
                    case ECGMontages.PS8EX_12_Leads_Breath:

                        back = Context.GetDrawable(Resource.Drawable.electrodes_PS8EX_12);
                        points = pointsPS8;
                        scalePoints = back.IntrinsicWidth / PS8drawableWidth;
                        break;

                    case ECGMontages.PS8EX_6_Leads:

                        back = Context.GetDrawable(Resource.Drawable.electrodes_PS8EX_6);
                        points = pointsPS8_6_Leads;
                        scalePoints = back.IntrinsicWidth / PS8drawableWidth;
                        break;

                    case ECGMontages.CR2_Waistcoat:
                        back = Context.GetDrawable(Resource.Drawable.electrodes_waistcoat);
                        points = pointsWaistcoat;
                        scalePoints = back.IntrinsicWidth / WaistcoatDrawableWidth;
                        break;

                    // NoDevice keeps whatever points the previous montage set.
                    case ECGMontages.NoDevice:
                        back = new ColorDrawable(Color.Chartreuse);
                        // A ColorDrawable has no intrinsic size, so Draw sizes it to the padded
                        // view, and its scale stays 1. A scale of 1 leaves point coordinates
                        // unscaled.
                        scalePoints = 1;
                        break;
                }
                // Provisional widths only. Draw recomputes all four stroke widths on every frame.
                circlepaintOuterGreen.StrokeWidth = pointStrokeWidth * scalePoints;
                circlepaintOuterRed.StrokeWidth = pointStrokeWidth * scalePoints;
                // Only schedules a redraw. The new drawable and points are used at the next Draw.
                Invalidate();


            }
        }


        /// <summary>
        /// Truncates rather than rounds.
        /// </summary>
        public int DpToPx(float sp)
        {
            // Example: density 2.625 and 14 dp gives 36.75, which becomes 36.
            return (int)(sp * Context.Resources.DisplayMetrics.Density);
        }

        public bool DrawNumericImpedances
        {
            get { return drawNumericImpedances; }
            // Invalidates so that numbers appear or disappear at the next draw.
            set { drawNumericImpedances = value; this.Invalidate(); }
        }


        /// <summary>
        /// Null until SetImpedances is called. While it is null, Draw shows only the white fills.
        /// </summary>
        ImpedanceDataArgs impedanceData;
        bool drawNumericImpedances = false;

        public void SetImpedances(ImpedanceDataArgs data)
        {
            // Passing null returns the view to plain white points at the next draw.
            impedanceData = data;
            Invalidate();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }


        /// <summary>
        /// Scales the background uniformly to fit the padded area, centring it horizontally. The
        /// canvas state is saved so that Restore undoes the translate and scale.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            // A non-positive intrinsic size means the drawable has none, so the padded view size
            // is used instead. That gives a scale of 1 on that axis.
            int backWidth = back.IntrinsicWidth > 0 ? back.IntrinsicWidth : Width - PaddingLeft - PaddingRight;
            int backHeight = back.IntrinsicHeight > 0 ? back.IntrinsicHeight : Height - PaddingTop - PaddingBottom;
            back.SetBounds(0, 0, backWidth, backHeight);
            canvas.Save();
            // Example: height 600 with no padding and a drawable height of 300 gives scaleY = 2.
            float scaleY = ((float)Height - PaddingTop - PaddingBottom) / backHeight;
            // The same factor is used on both axes, and it is the smaller fit, so the aspect ratio
            // is preserved.
            float scaleX = Math.Min(((float)Width - PaddingLeft - PaddingRight) / backWidth, scaleY);
            // Dividing by scaleX keeps the stroke's on-screen width constant after canvas.Scale.
            circlepaintOuterGreen.StrokeWidth = pointStrokeWidth * scalePoints / scaleX;
            circlepaintOuterRed.StrokeWidth = pointStrokeWidth * scalePoints / scaleX;
            circlepaintOuterYellow.StrokeWidth = pointStrokeWidth * scalePoints / scaleX;
            circlepaintOuterGrey.StrokeWidth = pointStrokeWidth * scalePoints / scaleX;

            var xOffset = 0;
            // Only horizontal slack is centred. When height is the limiting fit, any spare
            // vertical space falls below the picture. Example: view width 400 and drawable width
            // 232 at scale 1.5 leave 400 - 348 = 52, so the offset is 26.
            if (backWidth * scaleX < Width - PaddingLeft - PaddingRight)
            {
                xOffset = (int)(Width - PaddingLeft - PaddingRight - backWidth * scaleX) / 2;
            }

            canvas.Translate(PaddingLeft + xOffset, PaddingTop);
            canvas.Scale(scaleX, scaleX);
            back.Draw(canvas);


            if (impedanceData != null)
            {
                // For CR2 montages this stays true only while every non-G electrode is flagged
                // broken. In that case G is drawn grey instead of coloured.
                bool grProvodaNetu = true;

                // Other montages leave the flag true, but none of their point tables includes G,
                // so the flag has no effect for them. If the data holds only G, or is empty, the
                // loop never clears the flag.
                if(montage == ECGMontages.CR2_2_Leads || montage == ECGMontages.CR2_1_Lead || montage == ECGMontages.CR2_6_Leads || montage == ECGMontages.CR2_Waistcoat)
                {
                    foreach(var imp in impedanceData.Data)
                    {
                        var el = imp.Key;
                        // Item2 is the broken flag. One unbroken non-G electrode is enough to
                        // colour G normally.
                        if (!el.Equals(ECGElectrode.G) && !imp.Value.Item2)
                            grProvodaNetu = false;
                    }
                }

                foreach (var point in points)
                {
                    int x = point.Item1;
                    int y = point.Item2;
                    var e = point.Item3;
                    
                    // Electrodes missing from the data are skipped entirely, with not even the
                    // white fill drawn.
                    if (impedanceData.Data.ContainsKey(e))
                    {
                        // The fill is drawn first so that the ring painted next sits on top of it.
                        canvas.DrawCircle(x * scalePoints, y * scalePoints, pointRadius * scalePoints / scaleX, circlepaintInner);
                        if (!e.Equals(ECGElectrode.G) || !grProvodaNetu)
                        {
                            Paint paintNumber;
                            // Broken takes priority over the value: the ring and number are red
                            // whatever the number is.
                            if (impedanceData.Data[e].Item2)
                            {
                                canvas.DrawCircle(x * scalePoints, y * scalePoints, pointRadius * scalePoints / scaleX, circlepaintOuterRed);
                                paintNumber = impedanceNumbersPaintRed;
                            }
                            else
                            {
                                // Values up to 20 are green and higher unbroken values are yellow.
                                // Red means broken.
                                canvas.DrawCircle(x * scalePoints, y * scalePoints, pointRadius * scalePoints / scaleX, (impedanceData.Data[e].Item1 <= 20) ? circlepaintOuterGreen : circlepaintOuterYellow);
                                // The boundary is inclusive: 20.0 is green, 20.4 is yellow. A G
                                // value of -1 that is not flagged broken would also show green.
                                paintNumber = (impedanceData.Data[e].Item1 <= 20) ? impedanceNumbersPaintGreen : impedanceNumbersPaintYellow;
                            }
                            if (drawNumericImpedances)
                            {
                                // The number starts just right of the point centre. For W it is
                                // moved one radius left. The baseline sits one radius plus one
                                // text height below the centre.
                                float xPosition = x * scalePoints + scalePoints / scaleX;
                                if (e == ECGElectrode.W)
                                    xPosition = x * scalePoints - pointRadius * scalePoints / scaleX;
                                float yPosition = y * scalePoints + pointRadius * scalePoints / scaleX + paintNumber.TextSize;
                                // The "0" format rounds to a whole number, so 12.6 is shown as 13
                                // and -1 as -1.
                                canvas.DrawText(impedanceData.Data[e].Item1.ToString("0"), xPosition, yPosition, paintNumber);
                            }
                        } else
                        {
                            // Grey ring with no number, used for G while every other electrode in
                            // the data is broken.
                            canvas.DrawCircle(x * scalePoints, y * scalePoints, pointRadius * scalePoints / scaleX, circlepaintOuterGrey);
                        }
                    }
                }
            }
            else
            {
                // With no data, every point in the current table shows only its white fill and no
                // ring.
                foreach (var point in points)
                {
                    int x = point.Item1;
                    int y = point.Item2;

                    canvas.DrawCircle(x * scalePoints, y * scalePoints, pointRadius * scalePoints / scaleX, circlepaintInner);
                }
            }

            // Restores the canvas so the translate and scale do not leak into later drawing.
            canvas.Restore();
        }
    }
}
