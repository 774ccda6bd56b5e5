/*
 * Draws the curves of a CurveSet as stacked rows over a graph-paper grid, and lets the user page,
 * scroll and pinch through them. In the static mode, OnDraw paints a pre-rendered background
 * bitmap and then samples each visible curve from startTime, one point per pixel column. In
 * monitoring mode, OnData calls DoTicks, which erases a strip ahead of a sweep line using that
 * background and draws only the samples that arrived since the last call into an off-screen
 * bitmap; OnDraw then copies that bitmap to the screen. Touch events go through a GestureDetector
 * and a Scroller: drags and flings change startTime and verticalShift, TestPageSwitched turns
 * whole pages or rows of shift into a new firstCurveOnPage, and a two-finger pinch changes
 * curvesPerPage. The paints, Scroller and GestureDetector exist only after InitView, SetCurves
 * must run before monitoring is turned on, and the point arrays used for drawing are allocated by
 * ChangeSize or DrawToCanvas.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Linq;
using CurveSet = ECGSmartTrainer.Curves.CurveSet;
using IBaseCurve = ECGSmartTrainer.Curves.IBaseCurve;

namespace ECGSmartTrainer.Curves
{
    /// <summary>
    /// Implementing CurveSet.IIncomingDataListener lets SetCurves register the view so the curve
    /// set calls OnData; GestureDetector.IOnGestureListener receives the down, scroll and fling
    /// callbacks that OnTouchEvent feeds through gestureDetector for every touch event.
    /// </summary>
    public class CurveViewer : View, CurveSet.IIncomingDataListener, GestureDetector.IOnGestureListener
    {
        const string TAG = "CurveViewer";

        /// <summary>
        /// None of the constructors creates the paints, the Scroller or the GestureDetector;
        /// InitView does, and it has to run before the view is drawn, touched or styled through the
        /// pen setters.
        /// </summary>
        public CurveViewer(Context context) : base(context)
        {
        }

        public CurveViewer(Context context, IAttributeSet attrs) : base(context, attrs, 0)
        {
        }

        public CurveViewer(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public CurveViewer(System.IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        // Curve Pen Width
        float curvePenWidth = 6;

        public float GetCurvePenWidth()
        {
            return curvePenWidth;
        }

        /// <param name="curvePenWidth">New Pen Width</param>
        public void SetCurvePenWidth(float curvePenWidth)
        {
            // The width is kept in the field as well as on the pen, so InitView, which builds a
            // new curvePen, starts from the last width set; the pen line needs InitView to have
            // run first.
            this.curvePenWidth = curvePenWidth;
            curvePen.StrokeWidth = curvePenWidth;
            Invalidate();
        }

        /// <summary>
        /// Sets the Color To Draw The Curve With
        /// </summary>
        /// <param name="color">Curve Color</param>
        public void SetCurvePenColor(Color color)
        {
            // The color lives only on the pen, so a later InitView call resets it to black.
            curvePen.Color = color;
            Invalidate();
        }

        // Text Properties
        private Paint textBoxesPen;

        /// <value>
        /// Drawn Text Offset For Textbox Padding
        /// </value>
        int titleOffset = 20;

        /// <value>
        /// Font To Draw Curve Name From
        /// </value>
        Typeface textTypeface = Typeface.Serif;
        public Typeface GetTextTypeface()
        {
            return textTypeface;
        }

        /// <param name="typeface">New Text Font Used To Draw Curve Name</param>
        public void SetTextTypeface(Typeface typeface)
        {
            // Stored in the field too, so a later InitView gives its new textPen this typeface.
            textTypeface = typeface;
            textPen.SetTypeface(textTypeface);
            Invalidate();
        }

        /// <summary>
        /// Sets The Size Of Text
        /// </summary>
        /// <param name="size">New Text Size</param>
        public void SetTextSize(float size)
        {
            // Set only on the pen; InitView derives its own size from the screen density and
            // overwrites this value.
            textPen.TextSize = size;
            Invalidate();
        }

        /// <value>
        /// Color of TextBoxes
        /// </value>
        Color textBoxesColor = Color.Rgb(51, 59, 66);
        /// <summary>
        /// The cast packs the color into one ARGB integer, the form the Android graphics API uses
        /// for colors.
        /// </summary>
        public int GetTextBoxesColor()
        {
            return (int)textBoxesColor;
        }


        /// <summary>
        /// Sets The Color Of TextBoxes With Name Of Curve Channels
        /// </summary>
        /// <param name="textBoxesColor">Color</param>
        public void SetTextBoxesColor(Color textBoxesColor)
        {
            this.textBoxesColor = textBoxesColor;
            // textBoxesPen is created in InitView, so this setter also needs InitView to have run;
            // the rounded boxes drawn by DrawCurveTitle use the new color on the next draw.
            textBoxesPen.Color = textBoxesColor;
            Invalidate();
        }

        /// <value>
        /// Marker Of Whether Name Of Curve Channels Are Drawn With TextBoxes Or Not
        /// </value>
        bool enableTextboxes = false;

        /// <returns>
        /// True If Enabled
        /// </returns>
        public bool IsEnableTextboxes()
        {
            return enableTextboxes;
        }

        /// <summary>
        /// Sets Influency Of TextBoxes On Drawing Names
        /// </summary>
        /// <param name="enableTextboxes">True To Enable TextBoxes, False to Disable</param>
        public void SetEnableTextboxes(bool enableTextboxes)
        {
            // Read by DrawCurveTitle, and it matters only when no channel icons and no curve title
            // drawer are set.
            this.enableTextboxes = enableTextboxes;
            Invalidate();
        }

        /// <value>
        /// Marker Of Whether The Maximum Amount Of Curves On Screen Will Correspond To A Nine Patch Scroll Bar Drawer
        /// </value>
        bool drawNinePatchScrollBar = false;

        /// <returns>
        /// True If yes, False If No
        /// </returns>
        public bool IsDrawNinePatchScrollBar()
        {
            return drawNinePatchScrollBar;
        }

        /// <param name="drawNinePatchScrollBar">True To Use Nine Patch Scroll Bar</param>
        public void SetDrawNinePatchScrollBar(bool drawNinePatchScrollBar)
        {
            this.drawNinePatchScrollBar = drawNinePatchScrollBar;
            Invalidate();
        }

        /// <value>
        /// Marker Of Whether Scroll Bar Is Drawn Or Not
        /// </value>
        bool drawScrollBar = true;

        /// <param name="drawScrollBar">True To Draw Scroll Bar, False Else</param>
        public void SetDrawScrollBar(bool drawScrollBar)
        {
            this.drawScrollBar = drawScrollBar;
            Invalidate();
        }

        /// <returns>
        /// True IF Scroll Bar Is Drawn, False Else
        /// </returns>
        public bool IsDrawScrollBar()
        {
            return drawScrollBar;
        }

        /// <summary>
        /// When true, DoTicks subtracts each curve's buffer average from every sample, so a
        /// drifting baseline stays on the row's isoline; OnDraw and the buffer replay draw raw
        /// values.
        /// </summary>
        bool stabilizeZeroLine;

        /// <summary>
        /// When set, DrawCurveTitle draws channelsIcons[i] for curve index i instead of the curve
        /// name, so the array needs an entry for every curve index that can appear on screen.
        /// </summary>
        Bitmap[] channelsIcons;

        /// <summary>
        /// Sets Whether Zero Line Is Stabilized Or Not
        /// </summary>
        /// <param name="val">Stable Zero Line</param>
        public void SetStabilizeZeroLine(bool val)
        {
            // No redraw is requested; the setting takes effect with the next DoTicks.
            stabilizeZeroLine = val;
        }
        /// <summary>
        /// Sets The Icons For Channels
        /// </summary>
        /// <param name="bitmaps">Icons For All Channels</param>
        public void SetChannelsIcons(Bitmap[] bitmaps)
        {
            channelsIcons = bitmaps;
        }

        /// <value>
        /// Title To Draw
        /// </value>
        string title = "";

        /// <summary>
        /// Sets Title To Display
        /// </summary>
        /// <param name="title">Title</param>
        public void SetTitle(string title)
        {
            this.title = title;
            Invalidate();
        }

        /// <returns>
        /// Title Being Displayed
        /// </returns>
        public string GetTitle()
        {
            return title;
        }

        /// <value>
        /// Footer To Draw
        /// </value>
        string footer = "";

        /// <summary>
        /// Sets Footer To Display It
        /// </summary>
        /// <param name="footer">Footer</param>
        public void SetFooter(string footer)
        {
            this.footer = footer;
            Invalidate();
        }

        /// <returns>
        /// Displayed Footer
        /// </returns>
        public string GetFooter()
        {
            return footer;
        }

        /// <summary>
        /// Area the curves are drawn in. GetDrawingRect fills it in InitView,
        /// CheckMonitoringBuffer, SetMonitoring(false) and ChangeSize, and DrawToCanvas replaces it
        /// with the caller's rectangle. Its height divided by curvesPerPage gives the row height
        /// used everywhere below.
        /// </summary>
        Rect curveArea = new Rect();

        /// <summary>
        /// All five paints are created by InitView; the marker color set before then becomes the
        /// color of textPen, markerPen and markerNamePen.
        /// </summary>
        Paint curvePen;
        Paint textPen;
        Paint markerNamePen;
        Paint linePaint;
        Paint markerPen;

        /// <summary>
        /// Scratch rectangles reused for every title and frame: textSize receives text bounds and
        /// textRect the text origin. The two temp rects hold the source and destination of OnDraw's
        /// monitoring copy, so these draws allocate no new Rect.
        /// </summary>
        Rect textSize = new Rect();
        Rect textRect = new Rect();

        Rect tempDrawSrcRect = new Rect();
        Rect tempDrawDstRect = new Rect();

        /// <summary>
        /// Reads the screen density, creates the gesture objects and builds every paint from the
        /// current field values; the pen setters and the touch and draw paths all depend on it
        /// having run once.
        /// </summary>
        public void InitView()
        {
            GetDrawingRect(curveArea);
            DisplayMetrics metrics = new DisplayMetrics();

            // In the layout editor there is no window service to query, so a 160 dpi screen is
            // assumed.
            if (IsInEditMode)
            {
                metrics.Xdpi = 160;
                metrics.Ydpi = 160;
            }
            else
            {
                Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>()
                        .DefaultDisplay.GetMetrics(metrics);
            }

            // Pixels per centimetre are the dpi divided by 2.54 cm per inch, rounded down: at 160
            // dpi that is 62.99, stored as 62. These values replace any set earlier through
            // SetPointsPerCmX or SetPointsPerCmY.
            pointsPerCmX = (float)Java.Lang.Math.Floor((metrics.Xdpi / 2.54f));
            pointsPerCmY = (float)Java.Lang.Math.Floor((metrics.Ydpi / 2.54f));

            monitoring = false;

            // GestureDetector may only be built on a Looper thread, and here it is built only when
            // InitView runs on the main thread; OnTouchEvent uses it for every event.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                gestureDetector = new GestureDetector(Context, this);
            }
            mScroller = new Scroller(Context);

            curvePen = new Paint();
            curvePen.SetStyle(Paint.Style.Fill);
            curvePen.Color = Color.Black;
            curvePen.StrokeWidth = curvePenWidth;

            textPen = new Paint();
            textPen.Color = markerColor;
            textPen.StrokeWidth = 0;
            textPen.SetStyle(Paint.Style.Fill);
            // Text height is 0.4 cm on screen; for example, 62 px per cm gives a 24.8 px font.
            textPen.TextSize = pointsPerCmY / 2.5f;
            textPen.SetTypeface(textTypeface);
            textPen.AntiAlias = true;

            textBoxesPen = new Paint();
            textBoxesPen.Color = textBoxesColor;
            textBoxesPen.SetStyle(Paint.Style.Fill);

            markerPen = new Paint();
            markerPen.SetStyle(Paint.Style.Fill);
            markerPen.StrokeWidth = 1;
            markerPen.Color = markerColor;

            markerNamePen = new Paint();
            markerNamePen.Color = markerColor;
            markerNamePen.StrokeWidth = 0;
            markerNamePen.SetStyle(Paint.Style.Fill);
            markerNamePen.TextAlign = Paint.Align.Right;

            linePaint = new Paint();
            linePaint.SetStyle(Paint.Style.Fill);
            linePaint.Color = Color.Red;
        }

        /// <returns>
        /// Pen Used To Draw Scroll Indicator
        /// </returns>
        public Paint GetScrollIndicatorPaint()
        {
            return linePaint;
        }

        /// <summary>
        /// Number of curve rows that share the view height; the pinch in Scale keeps it between 2
        /// and 12.
        /// </summary>
        int curvesPerPage = 6;
        /// <summary>
        /// Index of the curve in the top row when verticalShift is zero.
        /// </summary>
        int firstCurveOnPage = 0;
        public int GetCurvesPerPage()
        {
            return curvesPerPage;
        }


        /// <param name="value">New Number Of Curves On Screen</param>
        public void SetCurvesPerPage(int value)
        {
            // Rearrange only requests a redraw; row heights are recomputed from the new value on
            // the next OnDraw or DoTicks.
            curvesPerPage = value;
            Rearrange();
        }

        public int GetFirstCurveOnPage()
        {
            return firstCurveOnPage;
        }


        /// <summary>
        /// Sets Index Of The First Curve On Screen
        /// </summary>
        /// <param name="value">First Curve Index</param>
        public void SetFirstCurveOnPage(int value)
        {
            // The sweep restarts at the left spacer. While monitoring, the read positions move to
            // the current curve lengths, so the new page starts with incoming data instead of a
            // backlog.
            firstCurveOnPage = value;
            ResetMonitoringX();

            if (monitoring)
            {
                UpdateCurvesMonitoringPos();
            }
            else
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Marks curves from firstCurveOnPage onward as read up to their current length. Only curve
        /// advances in the loop header, so the loop runs to the last curve in the set.
        /// firstMonitoredCurve is put one row above the page, matching the extra row DoTicks keeps
        /// when paging or scrolling.
        /// </summary>
        private void UpdateCurvesMonitoringPos()
        {
            firstMonitoredCurve = firstCurveOnPage - 1;
            for (int curveCount = 0, curve = firstCurveOnPage;
                 curve < cs.GetCount() && curveCount < curvesPerPage;
                 curve++)
            {
                monitoringPos[curve] = cs.GetCurve(curve).GetLength();
            }
        }

        /// <summary>
        /// Off-screen image of the sweep: DoTicks draws into monitoringBuffer, and OnDraw copies
        /// part of the bitmap to the screen. backgrBufferBitmap holds the pre-rendered grid at the
        /// same size and is used to erase ahead of the sweep.
        /// </summary>
        Bitmap monitoringBufferBitmap;
        Canvas monitoringBuffer;
        Bitmap backgrBufferBitmap;
        Canvas backgrBuffer;
        /// <summary>
        /// Size of the monitoring bitmap in view coordinates. With paging or vertical scroll it is
        /// two rows taller than curveArea, so a row above and a row below the page can be drawn.
        /// </summary>
        Rect monitoringArea;

        /// <summary>
        /// Set by the pinch gesture in Scale, and cleared by DoTicks once it has wiped the
        /// monitoring bitmap for the new row height.
        /// </summary>
        bool curvesPerPageChanged;

        /// <summary>
        /// Creates the monitoring bitmap lazily at the current view size. While the view has no
        /// size, it leaves monitoringBuffer null, which OnDraw checks before copying.
        /// </summary>
        private void CheckMonitoringBuffer()
        {
            if (monitoringBuffer == null)
            {
                GetDrawingRect(curveArea);

                if (!curveArea.IsEmpty)
                {

                    monitoringArea = new Rect();
                    monitoringArea.Set(curveArea);

                    if (enablePageSwipe || enableVerticalScroll)
                    {
                        // A negative inset grows the rect by one row at top and bottom, and the
                        // offset moves it down one row. With a height of 600 and 6 rows (a step of
                        // 100), top..top+600 becomes top..top+800, the same 800 px that
                        // RecreateBackgroundBuffer uses.
                        monitoringArea.Inset(0, -curveArea.Height() / curvesPerPage);
                        monitoringArea.Offset(0, curveArea.Height() / curvesPerPage);
                    }

                    monitoringBufferBitmap = Bitmap.CreateBitmap(monitoringArea.Width(), monitoringArea.Height(), Bitmap.Config.Argb8888);
                    monitoringBuffer = new Canvas(monitoringBufferBitmap);

                    // The new bitmap starts as plain grid, so the screen shows paper before the
                    // first data.
                    DrawBackground(monitoringBuffer, monitoringArea);
                }
            }
        }


        /// <summary>
        /// True between SetMonitoring(true) and SetMonitoring(false); SetCurves and DrawToCanvas
        /// also clear it without going through SetMonitoring.
        /// </summary>
        bool monitoring = false;

        /// <returns>
        /// True If Monitoring is On, False If Monitoring is Off
        /// </returns>
        public bool GetMonitoring()
        {
            return monitoring;
        }


        /// <summary>
        /// Sets A Monitoring Mode
        /// </summary>
        /// <param name="value">True If On, False If Off</param>
        public void SetMonitoring(bool value)
        {
            // Nothing happens when the mode is already set, so a repeated call does not reset the
            // sweep.
            if (value != monitoring)
            {
                monitoring = value;
                if (monitoring)
                {
                    // Dropping the canvas makes CheckMonitoringBuffer build a bitmap at the
                    // current size and paging setting. The background is rebuilt after monitoring
                    // is true, so RecreateBackgroundBuffer picks the taller size when paging.
                    monitoringBuffer = null;
                    CheckMonitoringBuffer();

                    RecreateBackgroundBuffer();

                    // Per-curve read positions and last points are sized to the curve count at
                    // this moment; a later SetCurves with more curves does not resize them.
                    monitoringPos = new int[cs.GetCount()];
                    lastPoints = new Point[cs.GetCount()];
                    ResetMonitoringX();

                    // Starting from the current lengths means the sweep shows only data that
                    // arrives after monitoring begins.
                    UpdateCurvesMonitoringPos();
                }
                else
                {
                    // The bitmap is left to the garbage collector, and the next OnDraw falls back
                    // to the static drawing from startTime.
                    GetDrawingRect(curveArea);
                    monitoringBuffer = null;
                }
            }
        }

        bool recording = false;

        /// <returns>
        /// True If Recording Mode Is On, False If Recording Mode Is Off
        /// </returns>
        public bool GetRecording()
        {
            return recording;
        }

        /// <summary>
        /// Sets A Recording Mode
        /// </summary>
        /// <param name="value">True If On, False If Off</param>
        public void SetRecording(bool value)
        {
            recording = value;
        }

        /// <value>
        /// X Scale Of Displayed Curves
        /// </value>
        float xScale;
        /// <summary>
        /// Pixels per second are xScale * pointsPerCmX / 10, and pointsPerCmX / 10 is pixels per
        /// millimetre, so xScale is millimetres of screen per second of signal. For example, 25
        /// with 63 points per cm gives 157.5 px/s.
        /// </summary>
        public float XScale
        {
            get { return xScale; }
            set
            {
                xScale = value;
                Invalidate();

            }
        }



        /// <value>
        /// Y Scale Of Displayed Curves
        /// </value>
        float yScale;
        /// <summary>
        /// A sample value v is drawn v * yScale * pointsPerCmY pixels above its row's isoline, so
        /// yScale is centimetres per unit of signal. For example, 1.5 with 62 points per cm puts a
        /// value of 1 at 93 px up.
        /// </summary>
        public float YScale
        {
            get { return yScale; }

            set
            {
                yScale = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Default until InitView replaces it with the screen density. SetPointsPerCmX neither
        /// redraws nor rebuilds the grid bitmap that uses this value, so the new spacing shows
        /// after the next size or color change.
        /// </summary>
        float pointsPerCmX = 45;
        /// <returns>
        /// Points Per Centimeter Multiplied By XScale Is A Distance Between Two Divisions On The Horizontal Timeline
        /// </returns>
        public float GetPointsPerCmX()
        {
            return pointsPerCmX;
        }


        /// <summary>
        /// Sets Points Per Horizontal Centimeter
        /// </summary>
        /// <param name="value">Points Per Centimeter</param>
        public void SetPointsPerCmX(float value)
        {
            pointsPerCmX = value;
        }

        /// <summary>
        /// The vertical counterpart. InitView also derives the text size from it, and the touch
        /// code uses it as the 1 cm limit for vertical shifts.
        /// </summary>
        float pointsPerCmY = 45;
        /// <returns>
        /// Points Per Centimeter Multiplied By YScale Is A Distance Between Two Divisions On The Vertical Timeline
        /// </returns>
        public float GetPointsPerCmY()
        {
            return pointsPerCmY;
        }


        /// <summary>
        /// Sets Points Per Vertical Centimeter
        /// </summary>
        /// <param name="value">Points Per Centimeter</param>
        public void SetPointsPerCmY(float value)
        {
            pointsPerCmY = value;
        }

        /// <value>
        /// Time Of Left Margin
        /// </value>
        double startTime;
        public double GetStartTime()
        {
            return startTime;
        }


        /// <param name="value">The Time Of Left Margin</param>
        public void SetStartTime(double value)
        {
            // Seconds from the curve start, shown at the left spacer in the static view. Drags and
            // flings move it, and DoScroll keeps it between 0 and the duration of curve 0.
            startTime = value;
            Invalidate();
        }

        /// <summary>
        /// Factor applied to the horizontal drag distance in DoScroll before that distance is
        /// turned into seconds through curve 0's frequency.
        /// </summary>
        float scrollStep;

        /// <value>
        /// Curves Object
        /// </value>
        CurveSet cs;
        public CurveSet GetCurves()
        {
            return cs;
        }

        /// <summary>
        /// Sets Curve Set To Display In Curve Viewer
        /// </summary>
        /// <param name="value">CurveSet</param>
        public void SetCurves(CurveSet value)
        {
            // Resets paging to the first curve and time 0, and turns monitoring off without
            // freeing the monitoring bitmap. The value must not be null, because the listener is
            // set on it, and zeroLineOffset gets one slot per curve.
            cs = value;
            firstCurveOnPage = 0;
            startTime = 0;
            monitoring = false;
            // Assigning the field replaces any listener the set had before.
            cs.incomingDataListener = this;
            zeroLineOffset = new float[cs.GetCount()];

            Rearrange();
        }

        /// <summary>
        /// Called by the curve set when data arrives. ticks is not used, because DoTicks works out
        /// the new samples from each curve's length. DoTicks ends with PostInvalidate, which may be
        /// called from a thread other than the UI thread.
        /// </summary>
        public void OnData(CurveSet curveSet, int ticks)
        {
            if (monitoring)
            {
                DoTicks();
            }
        }

        private void Rearrange()
        {
            Invalidate();
        }

        private Color graphPaperColor = Color.Rgb(255, 255, 160);
        public int GetGraphPaperColor()
        {
            return (int)graphPaperColor;
        }


        /// <summary>
        /// Sets Color Of Graph Paper
        /// </summary>
        /// <param name="graphPaperColor">Color</param>
        public void SetGraphPaperColor(Color graphPaperColor)
        {
            // ChangeSize rebuilds the grid bitmap with the new color and, while monitoring data
            // exists, replays the recent curves into a fresh monitoring bitmap.
            this.graphPaperColor = graphPaperColor;
            ChangeSize();
        }

        private Color graphPaperLinesColor = Color.Rgb(192, 192, 192);
        public int GraphPaperLinesColor => (int)graphPaperLinesColor;


        /// <summary>
        /// Sets Color Of Graph Paper Lines
        /// </summary>
        /// <param name="graphPaperLinesColor">Color</param>
        public void SetGraphPaperLinesColor(Color graphPaperLinesColor)
        {
            this.graphPaperLinesColor = graphPaperLinesColor;
            ChangeSize();
        }

        /// <summary>
        /// Public way to redraw the grid after changes that do not rebuild it themselves, such as
        /// new point densities or a new background drawer.
        /// </summary>
        public void InvalidateBackground()
        {
            ChangeSize();
        }


        /// <summary>
        /// When set, replaces the built-in graph paper in every background and monitoring bitmap.
        /// </summary>
        BackgroundDrawer backgroundDrawer;

        public abstract class BackgroundDrawer
        {
            protected BackgroundDrawer()
            {
            }

            /// <summary>
            /// Implementations fill the given rectangle of the canvas; for the background bitmap
            /// that rectangle starts at 0,0.
            /// </summary>
            public abstract void DrawBackground(Canvas dc, Rect area);
        }
        public void SetBackgroundDrawer(BackgroundDrawer backgroundDrawer)
        {
            // Takes effect only when the background bitmaps are rebuilt, for example through
            // InvalidateBackground.
            this.backgroundDrawer = backgroundDrawer;
        }


        /// <summary>
        /// Paints graph paper: a fill, vertical dashed lines every 5 mm with four dotted 1 mm lines
        /// between them, and horizontal dashed lines every 5 mm. Line positions count from 0,0 of
        /// the canvas.
        /// </summary>
        private void DrawBackground(Canvas dc, Rect area)
        {
            if (backgroundDrawer != null)
            {
                backgroundDrawer.DrawBackground(dc, area);
            }
            else
            {
                Paint bgPen = new Paint();
                bgPen.Color = graphPaperColor;
                bgPen.SetStyle(Paint.Style.Fill);
                dc.DrawRect(area, bgPen);

                // At 62 px per cm the major step is 31 px (5 mm) and majorGridStepX is 6.2 px (1
                // mm). minorGridStepX is 1.55 px and serves as both line width and dash length,
                // and dotStep is also 1.55 px.
                float pixPerMinorGridStepX = pointsPerCmX / 10f;
                float pixPerMinorGridStepY = pointsPerCmY / 10f;
                float minorGridStepX = pixPerMinorGridStepX / 4;

                float minorGridStepY = pixPerMinorGridStepY / 4;

                float pixPerMajorGridStepY = pointsPerCmY / 2;
                float pixPerMajorGridStepX = pointsPerCmX / 2;
                float majorGridStepX = pixPerMajorGridStepX / 5;
                float[] pts = new float[4];

                float dotStep = pixPerMajorGridStepY / 20;

                Paint bgGridPen = new Paint();
                bgGridPen.AntiAlias = true;
                bgGridPen.SetStyle(Paint.Style.Stroke);
                bgGridPen.Color = graphPaperLinesColor;
                bgGridPen.StrokeWidth = minorGridStepX;
                DashPathEffect effect = new DashPathEffect(new float[] { minorGridStepX, minorGridStepX }, minorGridStepX / 2);
                // The dot pattern lasts 1+3+1+3+1+3+1+7 = 20 dot steps, which is one 5 mm major
                // step in height, so every major square gets four dots on each dotted line at
                // matching heights; the 16-step phase sets where the pattern begins.
                DashPathEffect dotEffect = new DashPathEffect(new float[] { dotStep, dotStep * 3, dotStep, dotStep * 3, dotStep, dotStep * 3, dotStep, dotStep * 7 }, dotStep * 16);

                // With a width of 1000 and 31 px steps, 1000 / 31 is about 32.3, so lines at x = 0
                // to 32 steps are drawn and the last lands at 992.
                for (int x = 0; x <= area.Width() / pixPerMajorGridStepX; x++)
                {
                    bgGridPen.SetPathEffect(effect);
                    pts[0] = (float)Java.Lang.Math.Round(x * pixPerMajorGridStepX);
                    pts[1] = 0;
                    pts[2] = (float)Java.Lang.Math.Round(x * pixPerMajorGridStepX);
                    pts[3] = area.Height();
                    dc.DrawLines(pts, bgGridPen);

                    // Four 1 mm lines follow each major line, rounded to whole pixels; those after
                    // the last major line can fall past the right edge and are clipped by the
                    // canvas.
                    for (int majorX = 1; majorX < 5; majorX++)
                    {
                        bgGridPen.SetPathEffect(dotEffect);
                        int currentX = (int)Java.Lang.Math.Round(x * pixPerMajorGridStepX + majorX * majorGridStepX);
                        pts[0] = currentX;
                        pts[1] = 0;
                        pts[2] = currentX;
                        pts[3] = area.Height();
                        dc.DrawLines(pts, bgGridPen);
                    }
                }

                // Horizontal lines take their dash and width from the vertical density, and no
                // dotted lines are drawn between them.
                effect = new DashPathEffect(new float[] { minorGridStepY, minorGridStepY }, minorGridStepY / 2);
                bgGridPen.SetPathEffect(effect);
                bgGridPen.StrokeWidth = minorGridStepY;

                for (int y = 0; y <= area.Height() / pixPerMajorGridStepY; y++)
                {
                    pts[0] = 0;
                    pts[1] = (float)Java.Lang.Math.Round(y * pixPerMajorGridStepY);
                    pts[2] = area.Width();
                    pts[3] = (float)Java.Lang.Math.Round(y * pixPerMajorGridStepY);
                    dc.DrawLines(pts, bgGridPen);
                }
            }
        }

        /// <summary>
        /// Drawer Of Things Which Are Supposed To Be Displayed Before Drawing Curves
        /// </summary>
        BeforeCurvesDrawer beforeCurvesDrawer;

        /// <summary>
        /// Sweep position in buffer pixels: it starts at leftSpacer, advances by the pixels drawn
        /// in each DoTicks and wraps back at the right edge.
        /// </summary>
        int monitoringX;
        /// <summary>
        /// The part of a pixel of new data that has not yet been drawn, carried into the next tick.
        /// </summary>
        double monitoringXFraction;
        /// <summary>
        /// For each curve, the curve length at the last read. New samples are those between this
        /// and the current length, allowing for the ring buffer wrapping.
        /// </summary>
        int[] monitoringPos;
        /// <summary>
        /// Last point drawn per curve, so the next tick's segment starts where the previous one
        /// ended; null after a wipe.
        /// </summary>
        Point[] lastPoints;
        /// <summary>
        /// Curve in the top row of the monitoring bitmap. monitoringSubShift is verticalShift
        /// modulo the row height, which OnDraw uses to offset its copy; prevCurveShift is the
        /// empty-row count from the previous tick.
        /// </summary>
        int firstMonitoredCurve;
        int monitoringSubShift;
        int prevCurveShift;

        /// <summary>
        /// Sets every read position to 0, so the next DoTicks treats each curve's whole current
        /// length as new. It needs SetMonitoring(true) to have allocated monitoringPos.
        /// </summary>
        public void ResetMonitoring()
        {
            for (int i = 0; i < monitoringPos.Length; i++)
            {
                monitoringPos[i] = 0;
            }
        }

        /// <summary>
        /// Draws all pending data, then a 1 px marker line just behind the sweep across the whole
        /// bitmap height. If that tick has just wrapped monitoringX back to leftSpacer, the line
        /// would fall left of the spacer and is skipped.
        /// </summary>
        public void AddMonitoringPoint()
        {
            if (!monitoring)
            {
                return;
            }

            DoTicks();

            float[] pts = new float[4];
            pts[0] = monitoringX - 1;
            pts[1] = 0;
            pts[2] = pts[0];
            pts[3] = monitoringArea.Height();

            if (pts[0] > leftSpacer)
            {
                monitoringBuffer.DrawLines(pts, markerPen);
            }
        }
        /// <summary>
        /// Advances the monitoring sweep. It finds which curves sit in the rows and how much time
        /// of new data there is, erases a strip just ahead of the sweep from the background bitmap,
        /// draws each curve's new samples there, moves monitoringX on and requests a redraw. It
        /// needs monitoringPos, lastPoints, drawPts and drawPtArray to exist.
        /// </summary>
        private void DoTicks()
        {
            CheckMonitoringBuffer();

            // Integer row height, for example 600 / 6 = 100; any remainder of the height stays
            // empty below the last row.
            int curveStep = curveArea.Height() / curvesPerPage;
            int oldFirstMonitoredCurve = firstMonitoredCurve;
            int curvesToProcess;
            int curvesShift = 0;

            // With paging or vertical scroll, the bitmap holds curvesPerPage + 2 rows: one above
            // the page, the page itself, and one below.
            if (enablePageSwipe || enableVerticalScroll || curvesPerPageChanged)
            {
                // C# division and remainder keep the sign of verticalShift. With a 100 px row and
                // a shift of -150, monitoringSubShift is -50 and the quotient -1, so
                // firstMonitoredCurve equals firstCurveOnPage; with no shift it is one less. A
                // result below 0 means the top rows are empty: firstCurveOnPage 0 gives curve 0
                // with curvesShift 1.
                monitoringSubShift = verticalShift % curveStep;
                firstMonitoredCurve = firstCurveOnPage - verticalShift / curveStep - 1;
                if (firstMonitoredCurve < 0)
                {
                    curvesShift = -firstMonitoredCurve;
                    firstMonitoredCurve = 0;
                }

                // When the rows move to other curves or the row height changes, the whole bitmap
                // is reset to the background and the last points are dropped, so no line joins
                // points from different rows.
                if (prevCurveShift != curvesShift
                        || oldFirstMonitoredCurve != firstMonitoredCurve
                        || curvesPerPageChanged)
                {
                    monitoringBuffer.DrawBitmap(backgrBufferBitmap, monitoringArea, monitoringArea, null);
                    System.Array.Fill(lastPoints, null);

                    prevCurveShift = curvesShift;
                    curvesPerPageChanged = false;
                }

                curvesToProcess = curvesPerPage + 2;
            }
            else
            {
                curvesToProcess = curvesPerPage;
                firstMonitoredCurve = firstCurveOnPage;
                curvesShift = 0;
            }

            int count = 0;

            double maxTime = 0.0;
            double currentTime = 0.0;
            int curvesCount = 0;

            // First pass: find the time covered by the new data. When a curve's length is below
            // its saved position, the ring buffer has wrapped, so the new count is buffer length
            // minus saved position plus length. For example, a 5000-sample buffer with 4900 saved
            // and a length of 100 gives 200 samples, which is 0.4 s at 500 Hz.
            for (int i = firstMonitoredCurve; i < cs.GetCount() && curvesCount < curvesToProcess; curvesCount++, i++)
            {
                IBaseCurve curve = cs.GetCurve(i);
                int pos;
                if (curve.GetLength() < monitoringPos[i])
                {
                    pos = curve.GetBufferLength() - monitoringPos[i] + curve.GetLength();
                }
                else
                {
                    pos = curve.GetLength() - monitoringPos[i];
                }
                currentTime = (double)pos / (double)curve.GetFrequency();
                if (currentTime > maxTime)
                {
                    maxTime = currentTime;
                }
            }

            // Pixels per second of signal is xScale * pointsPerCmX / 10; for example, with xScale
            // 25 and 63 points per cm that is 157.5 px/s, so 0.1 s of new data gives 15.75 px: a
            // 15 px step, and the 0.75 px left over is carried into the next step, so the sweep
            // keeps the signal's time. The step is clamped so the write position never passes the
            // right edge of the monitoring buffer. The time used is currentTime from the last curve
            // processed in the loop above, not maxTime.
            double pixels = currentTime * (xScale * pointsPerCmX / 10f) + monitoringXFraction;
            int itemX = (int)System.Math.Min((int)pixels, monitoringArea.Width() - monitoringX);
            // With under one pixel of new data nothing is drawn, and the read positions and
            // fraction stay put, so these samples are counted again, together with later ones, on
            // the next call.
            if (itemX == 0)
            {
                return;

            }
            monitoringXFraction = pixels - (int)pixels;

            // The erased strip reaches 10 px past the new segment, leaving a gap between fresh and
            // old trace; it is cut off at the right edge of the bitmap.
            int cleanWidth = (int)System.Math.Min((int)pixels + 10, monitoringArea.Width() - monitoringX);

            // The background bitmap has the same size and layout as the monitoring bitmap, so the
            // same rectangle is copied from one to the other.
            Rect src = new Rect(monitoringX, 0, monitoringX + cleanWidth, monitoringArea.Bottom);
            RectF dst = new RectF(monitoringX, 0, monitoringX + cleanWidth, monitoringArea.Bottom);

            monitoringBuffer.DrawBitmap(backgrBufferBitmap, src, dst, null);

            int curveIndex = firstMonitoredCurve;
            count = 0;

            int drawIndex = firstMonitoredCurve;
            // Isoline of the first processed curve: the middle of its row, pushed down by the
            // empty rows. With a 100 px row and one empty row it is 150, and currentIndex, the
            // row's top, is 100.
            int curveIsoline = curveStep / 2 + curveStep * curvesShift;
            int currentIndex = curveIsoline - curveStep / 2;

            // The helper receives monitoringArea as its curves area and the erased strip src as
            // its monitoring area, so a BeforeCurvesDrawer can paint the freshly cleaned region
            // before the curves go on top.
            CurveViewer.CurvesDrawerHelper helper =
                    new CurveViewer.DoTicksCurvesDrawerHelper(monitoringArea, src, backgrBufferBitmap, drawIndex, curveIsoline, currentIndex, curveStep);
            if (beforeCurvesDrawer != null)
            {
                beforeCurvesDrawer.DoDraw(monitoringBuffer, helper);
            }

            while (curveIndex < cs.GetCount() && count < curvesToProcess)
            {
                IBaseCurve curve = cs.GetCurve(curveIndex);

                curveIsoline = helper.GetCurveIsoline(curveIndex);

                int bufLen;

                // The same wrap rule as in the first pass gives this curve's own count of new
                // samples, which are read and then marked as consumed.
                if (curve.GetLength() < monitoringPos[curveIndex])
                {
                    bufLen = curve.GetBufferLength() - monitoringPos[curveIndex] + curve.GetLength();
                }
                else
                {
                    bufLen = curve.GetLength() - monitoringPos[curveIndex];
                }
                float[] buf = new float[bufLen];

                curve.Read(ref buf, monitoringPos[curveIndex], bufLen);

                // Recomputed on every tick for each processed curve, whether or not stabilization
                // is on.
                zeroLineOffset[curveIndex] = CalcAverage(curve);

                monitoringPos[curveIndex] = curve.GetLength();
                int pts;
                // One point per pixel or per sample, whichever is fewer, plus slot 0 for the
                // previous end point.
                if (itemX > bufLen)
                    pts = bufLen;
                else
                    pts = itemX;
                pts++;
                drawPts[0] = lastPoints[curveIndex];
                // Fewer samples than pixels: each sample is placed pointOffset pixels after the
                // previous one. At 100 Hz and 157.5 px/s that is 1.575 px, so ten samples land at
                // offsets 0, 1, 3, 4, 6 and so on.
                if (itemX > bufLen)
                {

                    float pointOffset = (((xScale * pointsPerCmX) / 10f) / curve.GetFrequency());
                    for (int p = 0; p < pts - 1; p++)
                    {

                        int y;
                        // Values outside the bitmap are pinned just past its top or bottom edge,
                        // so the line runs off the edge instead of jumping to a far-off
                        // coordinate.
                        y = (curveIsoline - (int)((buf[p] - (stabilizeZeroLine ? zeroLineOffset[curveIndex] : 0.0f))
                                            * yScale * pointsPerCmY));

                        if (y < 0)
                        {
                            y = -1;
                        }
                        if (y > monitoringArea.Height())
                        {
                            y = monitoringArea.Height() + 1;
                        }
                        drawPts[p + 1].Set(monitoringArea.Left + monitoringX + (int)(p * pointOffset), y);
                    }
                }
                else
                {
                    // More samples than pixels: one sample per pixel is taken, at index floor(k *
                    // p), without averaging. For example, 200 samples over 63 px give k of about
                    // 3.17, picking samples 0, 3, 6, 9, 12 and so on.
                    float k = (float)bufLen / (float)itemX;
                    for (int p = 0; p < pts - 1; p++)
                    {
                        int y;
                        y = (curveIsoline - (int)((buf[(int)(k * p)] - (stabilizeZeroLine ? zeroLineOffset[curveIndex] : 0.0f))
                                            * yScale * pointsPerCmY));


                        if (y < 0)
                        {
                            y = -1;
                        }
                        if (y > monitoringArea.Height())
                        {
                            y = monitoringArea.Height() + 1;
                        }
                        try
                        {
                            drawPts[p + 1].Set(monitoringArea.Left + monitoringX + p, y);
                        }
                        catch (ArrayIndexOutOfBoundsException e)
                        {
                            Log.Error(TAG, e.Message);
                        }
                    }
                }
                if (pts > 1)
                {
                    // Copied into a new Point because drawPts is reused by the next curve and the
                    // next tick.
                    Point lastPt = drawPts[pts - 1];

                    lastPoints[curveIndex] = new Point(lastPt);
                }

                // At the sweep start, or after a wipe, there is no usable previous point, so slot
                // 0 takes the first new point and the line starts there instead of reaching back
                // from the right edge.
                if (monitoringX == leftSpacer || drawPts[0] == null)
                {
                    drawPts[0] = drawPts[1];
                }

                // Turns the polyline into DrawLines segment pairs; fewer than two points gives -1,
                // and nothing is drawn.
                int num_floats = ConvertPointsToFloats(drawPts, pts, drawPtArray);
                if (num_floats > 0)
                {
                    monitoringBuffer.DrawLines(drawPtArray, 0, num_floats, curvePen);
                }
                // The title is redrawn on each tick because the erasing strip passes over it.
                DrawCurveTitle(curveIndex, curveIsoline, helper, curve, monitoringBuffer);
                ++curveIndex;
                ++count;
            }
            // Wraps one pixel before the right edge: for example, a 1080 px view resets once
            // monitoringX reaches 1079.
            monitoringX += itemX;

            if (monitoringX >= (curveArea.Width() - 1))
            {
                ResetMonitoringX();
            }

            PostInvalidate();
        }

        /// <summary>
        /// Reads a whole buffer length of samples starting at the curve's current length and
        /// returns their mean. A buffer length of 0 makes the LINQ Average throw
        /// InvalidOperationException.
        /// </summary>
        private float CalcAverage(IBaseCurve curve)
        {
            int bufLen = curve.GetBufferLength();

            float[] buf = new float[bufLen];

            curve.Read(ref buf, curve.GetLength(), bufLen);
            return buf.Average();

        }

        /// <summary>
        /// Rebuilds the monitoring bitmap after a size or color change and redraws about one screen
        /// width of the latest samples, so the trace is not lost. The samples are split at the
        /// sweep: the older part, buf1, runs from monitoringX to the right, and the newer part,
        /// buf2, starts again at the left edge.
        /// </summary>
        private void RecreateBackgroundBufferWithCurves()
        {
            CheckMonitoringBuffer();

            int curveStep = curveArea.Height() / curvesPerPage;
            int curvesShift = 0;

            firstMonitoredCurve = firstCurveOnPage - verticalShift / curveStep - 1;
            if (firstMonitoredCurve < 0)
            {
                curvesShift = -firstMonitoredCurve;
                firstMonitoredCurve = 0;
            }

            int curvesToProcess = curvesPerPage + 2;
            int curvesCount = 0;
            // cleanWidth is 10 px, or less when the sweep is within 10 px of the right edge; the
            // redrawn trace stops that far short of the full width.
            int cleanWidth = (int)System.Math.Min(0 * (xScale * pointsPerCmX / 10f) + 10, monitoringArea.Width() - monitoringX);

            int curveIndex = firstMonitoredCurve;
            int curveIsoline;
            int curveStep2 = curveStep / 2 + curveStep * curvesShift;
            int currentIndex = curveStep2 - curveStep / 2;

            CurveViewer.CurvesDrawerHelper helper =
                    new DoTicksCurvesDrawerHelper(curveArea, monitoringArea, backgrBufferBitmap, firstMonitoredCurve, curveStep2, currentIndex, curveStep);
            if (beforeCurvesDrawer != null)
            {
                beforeCurvesDrawer.DoDraw(monitoringBuffer, helper);
            }

            while (curveIndex < cs.GetCount() && curvesCount < curvesToProcess)
            {
                IBaseCurve curve = cs.GetCurve(curveIndex);

                float pointOffset = (((xScale * pointsPerCmX) / 10f) / curve.GetFrequency());
                // Number of samples that fit the width: with 1000 px, a cleanWidth of 10 and a
                // pointOffset of 0.315, len is 3142.
                int len = (int)((curveArea.Width() - cleanWidth) / pointOffset);
                // Share of the samples placed right of the sweep: with monitoringX at 400 of 1000
                // px, fullProc is 0.4 and buf1 gets 60% of len.
                float fullProc = (float)monitoringX / (float)curveArea.Width();
                int buf1Len = (int)(len * (1.0f - fullProc));
                Point[] buf1 = new Point[buf1Len];
                Point[] buf2 = new Point[len - buf1Len];
                curveIsoline = helper.GetCurveIsoline(curveIndex);
                float[] buf = new float[len];
                // The window ends at the last read position; if fewer than len samples lie before
                // it, reading starts at 0.
                if (monitoringPos[curveIndex] - len > 0)
                {

                    curve.Read(ref buf, monitoringPos[curveIndex] - len, len);
                }

                else
                {
                    curve.Read(ref buf, 0, len);

                }
                // Later ticks continue from the current length.
                monitoringPos[curveIndex] = curve.GetLength();

                int y;
                float[] num_floats;

                for (int p = 0; p < len; p++)
                {
                    y = curveIsoline - (int)(buf[p] * yScale * pointsPerCmY);


                    if (y < 0)
                    {
                        y = -1;
                    }
                    if (y > monitoringArea.Height())
                    {
                        y = monitoringArea.Height() + 1;
                    }
                    if (p >= buf1.Length)
                    {
                        buf2[p - buf1.Length] = new Point();
                        buf2[p - buf1.Length].Set(monitoringArea.Left + (int)((p - buf1Len) * pointOffset), y);
                    }
                    else
                    {
                        buf1[p] = new Point();
                        buf1[p].Set(monitoringArea.Left + monitoringX + (int)(p * pointOffset), y);
                        buf1Len = p;
                    }
                }


                // The two parts are drawn as separate polylines, so no segment crosses the sweep
                // between newer and older data.
                num_floats = new float[buf2.Length * 4];
                if (buf2.Length > 0)
                {
                    int size = ConvertPointsToFloats(buf2, buf2.Length, num_floats);
                    if (size > 0)
                    {
                        monitoringBuffer.DrawLines(num_floats, 0, size, curvePen);
                    }
                }

                num_floats = new float[buf1.Length * 4];
                if (buf1.Length > 0)
                {
                    int size = ConvertPointsToFloats(buf1, buf1.Length, num_floats);
                    if (size > 0)
                    {
                        monitoringBuffer.DrawLines(num_floats, 0, size, curvePen);
                    }

                }

                DrawCurveTitle(curveIndex, curveIsoline, helper, curve, monitoringBuffer);

                ++curveIndex;
                ++curvesCount;
            }
            PostInvalidate();
        }

        /// <summary>
        /// Helper class to draw curves.
        /// </summary>
        public abstract class CurvesDrawerHelper
        {
            protected CurvesDrawerHelper()
            { }

            /// <summary>
            /// Returns an empty rectangle; OnDrawCurvesDrawerHelper keeps this result.
            /// </summary>
            public virtual Rect GetMonitoringArea()
            {
                return new Rect();
            }

            public abstract Rect GetCurvesArea();

            public abstract Bitmap GetMonitoringBitmap();

            public abstract int GetCurveIsoline(int curveIndex);

            public abstract int GetUpperBoundary(int curveIndex);
        }

        /// <summary>
        /// Used while monitoring. GetMonitoringBitmap returns the bitmap handed in, which DoTicks
        /// and RecreateBackgroundBufferWithCurves pass as the background bitmap.
        /// </summary>
        public class DoTicksCurvesDrawerHelper : CurvesDrawerHelper
        {
            private Rect curveArea;
            private Rect monitoringArea;
            private Bitmap monitoringBitmap;
            private int firstCurveIndex;
            private int firstCurveIsoline;
            private int firstUpperBound;
            private int curveStep;

            public DoTicksCurvesDrawerHelper(Rect curveArea, Rect monitoringArea, Bitmap monitoringBitmap, int firstCurveIndex, int firstCurveIsoline, int firstUpperBound, int curveStep)
            {
                this.curveArea = curveArea;
                this.monitoringArea = monitoringArea;
                this.firstCurveIndex = firstCurveIndex;
                this.firstCurveIsoline = firstCurveIsoline;
                this.firstUpperBound = firstUpperBound;
                this.curveStep = curveStep;
                this.monitoringBitmap = monitoringBitmap;
            }

            public override Rect GetMonitoringArea()
            {
                return monitoringArea;
            }

            public override Rect GetCurvesArea()
            {
                return curveArea;
            }

            public override int GetCurveIsoline(int curveIndex)
            {
                // Rows are evenly spaced: with first index 3, a first isoline of 150 and a step of
                // 100, curve 5 has its isoline at 350.
                int index = curveIndex - firstCurveIndex;
                return firstCurveIsoline + (index * curveStep);
            }

            public override int GetUpperBoundary(int curveIndex)
            {
                int index = curveIndex - firstCurveIndex;
                // The boundary sits 20% of a row below the row top. With a first upper bound of
                // 100 and a step of 100, the curve two rows past the first gets 100 + 200 + 20 =
                // 320, which DrawCurveTitle uses to place the name.
                return firstUpperBound + (index * curveStep) + (int)(0.2 * curveStep);
            }

            public override Bitmap GetMonitoringBitmap()
            {
                return monitoringBitmap;
            }
        }

        /// <summary>
        /// Used by OnDraw, where curves go straight onto the screen canvas, so there is no
        /// monitoring bitmap.
        /// </summary>
        public class OnDrawCurvesDrawerHelper : CurvesDrawerHelper
        {
            private Rect curveArea;
            private int firstCurveIndex;
            private int firstCurveIsoline;
            private int firstUpperBound;
            private int curveStep;

            public OnDrawCurvesDrawerHelper(Rect curveArea, int firstCurveIndex, int firstCurveIsoline, int firstUpperBound, int curveStep)
            {
                this.curveArea = curveArea;
                this.firstCurveIndex = firstCurveIndex;
                this.firstCurveIsoline = firstCurveIsoline;
                this.firstUpperBound = firstUpperBound;
                this.curveStep = curveStep;
            }

            public override Rect GetCurvesArea()
            {
                return curveArea;
            }

            public override int GetCurveIsoline(int curveIndex)
            {
                int index = curveIndex - firstCurveIndex;
                return firstCurveIsoline + (index * curveStep);
            }

            public override int GetUpperBoundary(int curveIndex)
            {
                int index = curveIndex - firstCurveIndex;
                return firstUpperBound + (index * curveStep) + (int)(0.2 * curveStep);
            }

            public override Bitmap GetMonitoringBitmap()
            {
                return null;
            }
        }

        /// <summary>
        /// Called once per frame or tick, before any curve, with the canvas being drawn and the
        /// current row geometry; what it draws lies under the traces.
        /// </summary>
        public abstract class BeforeCurvesDrawer
        {
            protected BeforeCurvesDrawer()
            { }

            public abstract void DoDraw(Canvas dc, CurvesDrawerHelper drawerHelper);
        }

        /// <summary>
        /// Sets Drawer Of Things Which Are Supposed To Be Displayed Before Drawing Curves
        /// </summary>
        /// <param name="beforeCurvesDrawer">Drawer</param>
        public void SetBeforeCurvesDrawer(BeforeCurvesDrawer beforeCurvesDrawer)
        {
            this.beforeCurvesDrawer = beforeCurvesDrawer;
        }


        /// <summary>
        /// Draws the label of curve i near the top of its row. It uses the icon when icons are set,
        /// otherwise the title drawer's output when one is set, otherwise the curve name in textPen
        /// with an optional rounded box. The variable y holds the fixed horizontal offset of 80 px,
        /// and x holds the vertical position.
        /// </summary>
        private void DrawCurveTitle(int i, int isoLine, CurveViewer.CurvesDrawerHelper cdh, IBaseCurve curve, Canvas canvas)
        {
            if (channelsIcons == null)
            {
                if (curveTitleDrawer != null)
                {
                    curveTitleDrawer.DrawTitle(canvas, curve, isoLine);
                }
                else
                {
                    textPen.GetTextBounds(curve.GetName(), 0, curve.GetName().Length, textSize);
                    int textH = Java.Lang.Math.Abs(textSize.Height());
                    int textW = Java.Lang.Math.Abs(textSize.Width());

                    int upperBound = cdh.GetUpperBoundary(i);

                    int y = 80;
                    // The text baseline is one text height below the upper boundary, for example
                    // 320 + 25 = 345, so the glyphs sit just under it.
                    int x = upperBound + textH;

                    if (enableTextboxes)
                    {
                        RectF rect;
                        // The box is at least 46 px wide, and shorter names are centred in it: a
                        // 30 px name starts 8 px in.
                        if (textW < 46)
                            rect = new RectF(y, x - textH, y + 46, x);
                        else
                            rect = new RectF(y, x - textH, y + textW, x);

                        textRect.Left = y + (int)(rect.Width() - textPen.MeasureText(curve.GetName())) / 2;
                        textRect.Top = x;
                        // The box then grows by titleOffset, 20 px, on every side and is drawn
                        // with 8 px rounded corners behind the text.
                        rect.Inset(-titleOffset, -titleOffset);
                        canvas.DrawRoundRect(rect, 8, 8, textBoxesPen);
                    }
                    else
                    {
                        textRect.Left = y;
                        textRect.Top = x;
                    }

                    canvas.DrawText(curve.GetName(), textRect.Left, textRect.Top, textPen);
                }
            }
            else
            {
                // Icons are drawn at their own pixel size, with the top-left corner 80 px across
                // and on the row's upper boundary.
                int upperBound = cdh.GetUpperBoundary(i);

                int y = 80;
                int x = upperBound;
                canvas.DrawBitmap(channelsIcons[i], y, x, new Paint());
            }
        }
        private void ResetMonitoringX()
        {
            // Sweeps restart at the left spacer rather than at 0.
            monitoringX = leftSpacer;
        }

        /// <summary>
        /// Canvas.DrawLines takes four floats per separate segment, so a polyline of n points
        /// becomes n - 1 segments and 4(n - 1) floats, with every inner point written twice. For
        /// example, points A, B, C give Ax, Ay, Bx, By, Bx, By, Cx, Cy.
        /// </summary>
        private float[] ConvertPointsToFloats(Point[] pts, int count)
        {
            if (pts.Length < 2)
            {
                return null;
            }

            float[] ret_val = new float[(count - 1) * 2 * 2];
            ret_val[0] = pts[0].X;
            ret_val[1] = pts[0].Y;


            for (int i = 1; i < (count - 1); i++)
            {
                ret_val[i * 4 - 2] = pts[i].X;
                ret_val[i * 4 - 1] = pts[i].Y;
                ret_val[i * 4 + 0] = pts[i].X;
                ret_val[i * 4 + 1] = pts[i].Y;
            }

            ret_val[ret_val.Length - 2] = pts[count - 1].X;
            ret_val[ret_val.Length - 1] = pts[count - 1].Y;

            return ret_val;
        }

        /// <summary>
        /// Writes the same layout into the caller's array, which needs room for 4(count - 1)
        /// floats; drawPtArray has four per pixel of width. Returns the number of floats filled, or
        /// -1 for fewer than two points.
        /// </summary>
        private int ConvertPointsToFloats(Point[] pts, int count, float[] ptarray)
        {
            if (count < 2)
            {
                return -1;
            }

            int ret_val = (count - 1) * 2 * 2;

            ptarray[0] = pts[0].X;
            ptarray[1] = pts[0].Y;


            for (int i = 1; i < (count - 1); i++)
            {
                ptarray[i * 4 - 2] = pts[i].X;
                ptarray[i * 4 - 1] = pts[i].Y;
                ptarray[i * 4 + 0] = pts[i].X;
                ptarray[i * 4 + 1] = pts[i].Y;
            }

            ptarray[ret_val - 2] = pts[count - 1].X;
            ptarray[ret_val - 1] = pts[count - 1].Y;

            return ret_val;
        }

        /// <returns>
        /// Pen To Draw Time Marker Name
        /// </returns>
        public Paint GetTextPen()
        {
            return textPen;
        }

        /// <returns>
        /// Pen To Draw Markers
        /// </returns>
        public Paint GetMarkerPen()
        {
            return markerPen;
        }

        /// <summary>
        /// Initial value that InitView gives to textPen, markerPen and markerNamePen.
        /// </summary>
        private Color markerColor = Color.Red;
        public int GetMarkerColor()
        {
            return (int)markerColor;
        }


        /// <summary>
        /// Sets Color Of Markers And Marker Names
        /// </summary>
        /// <param name="value">Color</param>
        public void SetMarkerColor(Color value)
        {
            // Lines already swept into the monitoring bitmap keep the old color. While monitoring,
            // the screen is refreshed by the next tick, so only the static view is invalidated
            // here. This setter needs InitView first.
            markerColor = value;
            textPen.Color = markerColor;
            markerPen.Color = markerColor;
            if (!monitoring)
            {
                Invalidate();
            }
        }

        bool drawMarkerNames = false;

        /// <summary>
        /// When set, and no icons are set, DrawCurveTitle hands it the canvas, the curve and the
        /// isoline instead of drawing the name itself.
        /// </summary>
        CurveTitleDrawer curveTitleDrawer;

        public CurveTitleDrawer GetCurveTitleDrawer()
        {
            return curveTitleDrawer;
        }


        /// <param name="curveTitleDrawer">Curve Title Drawer</param>
        public void SetCurveTitleDrawer(CurveTitleDrawer curveTitleDrawer)
        {
            this.curveTitleDrawer = curveTitleDrawer;
        }

        public bool GetDrawMarkerNames()
        {
            return drawMarkerNames;
        }


        /// <summary>
        /// Sets Whether Time Markers' Names Are Drawn
        /// </summary>
        /// <param name="value">True To Draw Names, False To Not Draw Them</param>
        public void SetDrawMarkerNames(bool value)
        {
            drawMarkerNames = value;
        }

        /// <summary>
        /// Average of each curve's buffer from the last tick, indexed by curve; SetCurves sizes it
        /// to the curve count.
        /// </summary>
        float[] zeroLineOffset;

        private bool removeCurveOffset = false;

        /// <value>
        /// Setting of Baseline Offset
        ///  True - remove the offset from the baseline
        /// </value>
        public bool RemoveCurveOffset
        {
            get { return removeCurveOffset; }
            set { removeCurveOffset = value; }
        }

        /// <summary>
        /// Returns the shared curveBuffer, allocating a new one only when the requested length
        /// differs, so repeated calls with one length reuse the same array.
        /// </summary>
        private float[] CurveBufferFactory(int Length)
        {
            if (curveBuffer == null || curveBuffer.Length != Length)
            {
                curveBuffer = new float[Length];
            }
            return curveBuffer;
        }


        /// <summary>
        /// Vertical drag offset in pixels, negative when the content has moved up toward later
        /// curves. TestPageSwitched turns whole pages or rows of it into a change of
        /// firstCurveOnPage and resets it to 0.
        /// </summary>
        private int verticalShift;

        private float[] curveBuffer;

        /// <returns>
        /// Drawer Of Things Which Are Supposed To Be Displayed Before Drawing Curves
        /// </returns>
        public BeforeCurvesDrawer GetBeforeCurvesDrawer()
        {
            return beforeCurvesDrawer;
        }

        /// <value>
        /// The Left Spacer Space Where Curve Values Are Not Displayed In Pixels
        /// </value>
        int leftSpacer;


        /// <summary>
        /// One reusable Point per pixel column plus one, and four floats per column for DrawLines;
        /// ChangeSize and DrawToCanvas reallocate both to match the width.
        /// </summary>
        Point[] drawPts;
        float[] drawPtArray;


        public int GetLeftSpacer()
        {
            return leftSpacer;
        }


        /// <param name="leftSpacer">The Left Spacer Space Where Curve Values Are Not Displayed In Pixels</param>
        public void SetLeftSpacer(int leftSpacer)
        {
            // monitoringX keeps its value until the next wrap or reset.
            this.leftSpacer = leftSpacer;
        }

        /// <summary>
        /// Seconds of signal across the page after the spacer: a 1080 px page with an 80 px spacer,
        /// xScale 25 and 63 points per cm gives 1000 / 157.5, about 6.35 s.
        /// </summary>
        public double GetVisibleTime(int pageWidth, float pointsPerCm)
        {
            return (pageWidth - leftSpacer) / (xScale * pointsPerCm / 10f);
        }


        /// <summary>
        /// Renders the static view onto any canvas, such as an off-screen bitmap, for the given
        /// area, density and start time. It turns monitoring off, and curveArea, both densities,
        /// startTime and the buffers stay set for that area after it returns; it always returns
        /// true.
        /// </summary>
        public bool DrawToCanvas(Canvas canvas, Rect drawArea, float pointsPerCm, double fromTime)
        {
            curveArea = drawArea;
            monitoring = false;
            pointsPerCmX = pointsPerCmY = pointsPerCm;

            RecreateBackgroundBuffer();

            // The point arrays are rebuilt for the new width before OnDraw uses them.
            drawPts = new Point[(curveArea.Width() + 1)];
            for (int i = 0; i < drawPts.Length; i++)
            {
                drawPts[i] = new Point();
            }

            drawPtArray = new float[(curveArea.Width() * 4)];
            monitoringBuffer = null;

            startTime = fromTime;

            OnDraw(canvas);

            return true;
        }

        /// <summary>
        /// Renders the grid into a bitmap the size of curveArea; when monitoring with paging or
        /// vertical scroll, the bitmap is 1 + 2 / curvesPerPage times as tall, such as 600 * (1 +
        /// 2/6) = 800, to match the monitoring bitmap. With an empty area, the previous bitmap is
        /// kept.
        /// </summary>
        private void RecreateBackgroundBuffer()
        {
            if (curveArea.IsEmpty)
            {
                return;
            }

            if (monitoring && (enablePageSwipe || enableVerticalScroll))
            {
                int height = (int)(curveArea.Height() * (1.0f + (2.0f / curvesPerPage)));

                backgrBufferBitmap = Bitmap.CreateBitmap(curveArea.Width(), height, Bitmap.Config.Argb8888);
                backgrBuffer = new Canvas(backgrBufferBitmap);

                DrawBackground(backgrBuffer, new Rect(0, 0, curveArea.Width(), height));
            }
            else
            {
                int height = curveArea.Height();
                backgrBufferBitmap = Bitmap.CreateBitmap(curveArea.Width(), height, Bitmap.Config.Argb8888);
                backgrBuffer = new Canvas(backgrBufferBitmap);

                DrawBackground(backgrBuffer, new Rect(0, 0, curveArea.Width(), height));
            }
        }

        /// <summary>
        /// Rebuilds everything that depends on the view size, in order: the area, the background
        /// bitmap, the point arrays and the monitoring bitmap. The monitoring bitmap is dropped
        /// and, once monitoring data exists for all current curves, rebuilt with the recent trace.
        /// </summary>
        private void ChangeSize()
        {
            GetDrawingRect(curveArea);
            RecreateBackgroundBuffer();

            drawPts = new Point[(curveArea.Width() + 1)];
            for (int i = 0; i < drawPts.Length; i++)
            {
                drawPts[i] = new Point();
            }

            drawPtArray = new float[(curveArea.Width() * 4)];
            monitoringBuffer = null;

            // monitoringPos stays allocated after monitoring ends, so the replay runs whenever it
            // has a slot for every curve of the set.
            if (curveArea.Height() > 0 && monitoringPos != null && monitoringPos.Length >= cs.GetCount())
            {
                RecreateBackgroundBufferWithCurves();
            }
        }

        /// <summary>
        /// Layout calls this for each new size, including the first, so the buffers exist before
        /// the first sized draw.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            ChangeSize();
        }

        protected override void OnMeasure(int WidthMeasureSpec, int HeightMeasureSpec)
        {
            base.OnMeasure(WidthMeasureSpec, HeightMeasureSpec);
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (cs == null || curveArea.IsEmpty)
            {
                return;
            }
            // The same integer row height that DoTicks uses.
            int curveStep = curveArea.Height() / curvesPerPage;

            if (monitoring)
            {
                // The monitoring buffer holds one row above the page when paging or scrolling, so
                // the page starts one row down, less the part of a row scrolled.
                CheckMonitoringBuffer();
                if (monitoringBuffer == null)
                {
                    return;
                }
                // With a 100 px row and a monitoringSubShift of -30, top is 130, so the copy
                // starts 30 px lower in the bitmap and the content appears moved up; with +30, top
                // is 70.
                int top = (enablePageSwipe || enableVerticalScroll) ? curveStep - monitoringSubShift : 0;
                tempDrawSrcRect.Set(0, top, curveArea.Width(), top + curveArea.Height());
                tempDrawDstRect.Set(curveArea);
                canvas.DrawBitmap(monitoringBufferBitmap, tempDrawSrcRect, tempDrawDstRect, null);
                return;
            }

            // Otherwise the page is drawn from startTime over the background, one point a pixel
            // column after the left spacer, with the rows placed as in the monitoring buffer.
            if (backgrBufferBitmap == null)
            {
                return;
            }
            canvas.DrawBitmap(backgrBufferBitmap, curveArea.Left, curveArea.Top, null);
            int curvesShift = 0;
            // As in DoTicks, drawing starts one curve above the page and counts empty rows when
            // that index is below 0.
            int firstCurve = firstCurveOnPage - verticalShift / curveStep - 1;
            if (firstCurve < 0)
            {
                curvesShift = -firstCurve;
                firstCurve = 0;
            }
            // With a 100 px row, firstCurveOnPage 2 and no shift, firstCurve is 1 and its isoline
            // is 50 px above the area's top, so curve 2 is centred at top + 50. With
            // firstCurveOnPage 0, curvesShift is 1 and curve 0 sits at top + 50.
            int firstIsoline = curveArea.Top + curveStep / 2 + curveStep * (curvesShift - 1) + verticalShift % curveStep;
            CurvesDrawerHelper helper = new OnDrawCurvesDrawerHelper(curveArea, firstCurve, firstIsoline, firstIsoline - curveStep / 2, curveStep);
            if (beforeCurvesDrawer != null)
            {
                beforeCurvesDrawer.DoDraw(canvas, helper);
            }

            float pixelsPerSecond = xScale * pointsPerCmX / 10f;
            for (int i = firstCurve; i < cs.GetCount() && i < firstCurve + curvesPerPage + 2; i++)
            {
                IBaseCurve curve = cs.GetCurve(i);
                int isoline = helper.GetCurveIsoline(i);
                // At 500 Hz and 157.5 px/s each pixel covers about 3.17 samples. The buffer holds
                // enough samples for the width after the spacer, and each column takes the sample
                // at floor((x - leftSpacer) * samplesPerPixel), stopping where the read data ends.
                float samplesPerPixel = curve.GetFrequency() / pixelsPerSecond;
                float[] buf = new float[(int)((curveArea.Width() - leftSpacer + 1) * samplesPerPixel) + 1];
                // Reading starts at startTime times the frequency: for example, 2 s at 500 Hz is
                // sample 1000.
                int read = curve.Read(ref buf, (int)(startTime * curve.GetFrequency()), buf.Length);
                int count = 0;
                for (int x = leftSpacer; x <= curveArea.Width() && (int)((x - leftSpacer) * samplesPerPixel) < read; x++)
                {
                    float value = buf[(int)((x - leftSpacer) * samplesPerPixel)];
                    drawPts[count++].Set(curveArea.Left + x, isoline - (int)(value * yScale * pointsPerCmY));
                }
                int size = ConvertPointsToFloats(drawPts, count, drawPtArray);
                if (size > 0)
                {
                    canvas.DrawLines(drawPtArray, 0, size, curvePen);
                }
                DrawCurveTitle(i, isoline, helper, curve, canvas);
            }
        }
        /// <summary>
        /// Checked by OnFling; when false, flings are ignored and only drags move the view.
        /// </summary>
        bool enableFlingScrolling = true;

        /// <returns>
        /// True If Fast Scrolling Is Chosen, False If Not
        /// </returns>
        public bool IsEnableFlingScrolling()
        {
            return enableFlingScrolling;
        }


        /// <param name="enableFlingScrolling">True To Enable Fast Scrolling, False To Disable It</param>
        public void SetEnableFlingScrolling(bool enableFlingScrolling)
        {
            this.enableFlingScrolling = enableFlingScrolling;
        }

        /// <summary>
        /// With page swipe, drags move whole pages of curvesPerPage rows and snap through
        /// DoAlignVertically; vertical scroll without it moves row by row. Either one makes the
        /// monitoring bitmaps two rows taller.
        /// </summary>
        bool enablePageSwipe = true;

        public bool IsEnablePageSwipe()
        {
            return enablePageSwipe;
        }


        /// <summary>
        /// While locked, OnScroll ignores drags; flings and pinches still act.
        /// </summary>
        public void LockPageSwipe()
        {
            lockPageSwipe = true;
        }

        public void UnlockPageSwipe()
        {
            lockPageSwipe = false;
        }

        /// <summary>
        /// The bitmaps are not rebuilt here, so a monitoring bitmap keeps its height until
        /// SetMonitoring or a size change rebuilds it.
        /// </summary>
        public void SetEnableVerticalScroll(bool value)
        {
            enableVerticalScroll = value;
        }

        public bool IsEnableVerticalScroll()
        {
            return enableVerticalScroll;
        }

        /// <param name="enablePageSwipe">True To Enable And False To Disable</param>
        public void SetEnablePageSwipe(bool enablePageSwipe)
        {
            // The flag is changed before the buffers are rebuilt, so they are built with the new
            // paging setting.
            if (enablePageSwipe != this.enablePageSwipe)
            {
                this.enablePageSwipe = enablePageSwipe;
                monitoringBuffer = null;

                CheckMonitoringBuffer();
                RecreateBackgroundBuffer();
            }

            this.enablePageSwipe = enablePageSwipe;
        }

        bool lockPageSwipe = false;

        bool enableVerticalScroll = false;

        /// <summary>
        /// Fraction of the view height a drag must exceed for DoAlignVertically to complete a page
        /// switch; at 600 px that is 120 px, and shorter drags spring back.
        /// </summary>
        float pageSwitchThreshold = 0.2f;

        GestureDetector gestureDetector;

        /// <value>
        /// Duration Of Page Switch Operation
        /// </value>
        int pageSwitchDuration = 1000;

        /// <summary>
        /// These fields are static, so the touch state is shared by every CurveViewer instance. The
        /// Id fields hold a pointer's action index as a float, and -1 marks an unset pointer or
        /// coordinate.
        /// </summary>
        static float pointerOneId = -1;
        static float pointerTwoId = -1;

        static float pointerOneStartXCoordinate = -1;
        static float pointerOneStartYCoordinate = -1;
        static float pointerTwoStartXCoordinate = -1;
        static float pointerTwoStartYCoordinate = -1;

        static float pointerOneEndXCoordinate = -1;
        static float pointerOneEndYCoordinate = -1;
        static float pointerTwoEndXCoordinate = -1;
        static float pointerTwoEndYCoordinate = -1;

        /// <summary>
        /// Every event first goes to the gesture detector, which calls OnDown, OnScroll and
        /// OnFling; the switch then tracks up to two fingers for the pinch. The event is always
        /// consumed.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent ev)
        {
            gestureDetector.OnTouchEvent(ev);
            MotionEventActions pointerAction = ev.Action;

            switch (pointerAction)
            {
                case MotionEventActions.Down:
                    pointerOneId = ev.ActionIndex;

                    pointerOneStartXCoordinate = ev.GetX((int)pointerOneId);
                    pointerOneStartYCoordinate = ev.GetY((int)pointerOneId);
                    pointerOneEndXCoordinate = ev.GetX((int)pointerOneId);
                    pointerOneEndYCoordinate = ev.GetY((int)pointerOneId);

                    break;

                // Pointer2Down is the down action of the pointer at index 1, so only a second
                // finger at that index starts a pinch.
                case MotionEventActions.Pointer2Down:

                    pointerTwoId = ev.ActionIndex;

                    pointerTwoStartXCoordinate = ev.GetX((int)pointerTwoId);
                    pointerTwoStartYCoordinate = ev.GetY((int)pointerTwoId);
                    pointerTwoEndXCoordinate = ev.GetX((int)pointerTwoId);
                    pointerTwoEndYCoordinate = ev.GetY((int)pointerTwoId);

                    break;

                case MotionEventActions.Move:

                    Scale(ev);

                    break;

                // When the last finger lifts after a drag, the view snaps to a page or row at
                // once. The exception is a fling that has just started with under 1 cm of vertical
                // shift; there, DoScroll aligns when the fling ends.
                case MotionEventActions.Up:

                    if (scrollingNow)
                    {
                        if (!isFlinging || Java.Lang.Math.Abs(verticalShift) >= pointsPerCmY)
                        {
                            DoAlignVertically();
                            scrollingNow = false;
                        }
                    }

                    ResetPointers();

                    break;
            }

            return true;
        }

        private float GetStartDistance()
        {
            // -1 while fewer than two fingers are tracked.
            if (pointerOneId < 0 || pointerTwoId < 0)
            {
                return -1;
            }

            return GetDistance(pointerOneStartXCoordinate, pointerOneStartYCoordinate, pointerTwoStartXCoordinate, pointerTwoStartYCoordinate);
        }

        /// <summary>
        /// Screen y grows downward, so this returns 1 for a finger that moved up and -1 for one
        /// that moved down or not at all. It returns 0 only when just the second pointer is
        /// tracked; with nothing tracked, both y values are -1, giving -1.
        /// </summary>
        private int GetOnePointerYDirection()
        {

            if (pointerOneId < 0 && pointerTwoId >= 0)
            {
                return 0;
            }


            if (pointerOneStartYCoordinate - pointerOneEndYCoordinate > 0)
            {
                return 1;

            }

            return -1;
        }

        private void ResetPointers()
        {
            pointerOneId = -1;
            pointerTwoId = -1;

            pointerOneStartXCoordinate = -1;
            pointerOneStartYCoordinate = -1;
            pointerTwoStartXCoordinate = -1;
            pointerTwoStartYCoordinate = -1;

            pointerOneEndXCoordinate = -1;
            pointerOneEndYCoordinate = -1;
            pointerTwoEndXCoordinate = -1;
            pointerTwoEndYCoordinate = -1;

        }

        /// <summary>
        /// Updates the end position of the tracked pointer at the event's action index. With two
        /// fingers tracked, it compares their start and end distances: pinching in by over 40 px
        /// adds a row, up to 12, and spreading by over 40 px removes one, down to 2. The start
        /// points then move to the current ones, so each further 40 px changes the count again.
        /// </summary>
        private void Scale(MotionEvent ev)
        {
            int pointerPosition = ev.ActionIndex;

            float X = ev.GetX(pointerPosition);
            float Y = ev.GetY(pointerPosition);


            if (pointerPosition == pointerOneId)
            {
                pointerOneEndXCoordinate = X;
                pointerOneEndYCoordinate = Y;

            }
            else if (pointerPosition == pointerTwoId)
            {
                pointerTwoEndXCoordinate = X;
                pointerTwoEndYCoordinate = Y;
            }

            if (pointerTwoId < 0 || pointerOneId < 0)
            {
                return;
            }

            float ST = GetStartDistance();
            float ET = GetEndDistance();

            if (ST - ET > 40)
            {

                if (curvesPerPage < 12)
                {
                    curvesPerPage++;

                    pointerOneStartXCoordinate = pointerOneEndXCoordinate;
                    pointerOneStartYCoordinate = pointerOneEndYCoordinate;
                    pointerTwoStartXCoordinate = pointerTwoEndXCoordinate;
                    pointerTwoStartYCoordinate = pointerTwoEndYCoordinate;

                    // Tells DoTicks to wipe the monitoring bitmap for the new row height.
                    curvesPerPageChanged = true;
                }
            }
            else if (ST - ET < -40)
            {
                if (curvesPerPage > 2)
                {

                    curvesPerPage--;

                    pointerOneStartXCoordinate = pointerOneEndXCoordinate;
                    pointerOneStartYCoordinate = pointerOneEndYCoordinate;
                    pointerTwoStartXCoordinate = pointerTwoEndXCoordinate;
                    pointerTwoStartYCoordinate = pointerTwoEndYCoordinate;

                    curvesPerPageChanged = true;
                }
            }
        }

        private float GetEndDistance()
        {
            if (pointerOneId < 0 || pointerTwoId < 0)
            {
                return -1;

            }

            return GetDistance(pointerOneEndXCoordinate, pointerOneEndYCoordinate, pointerTwoEndXCoordinate, pointerTwoEndYCoordinate);
        }

        private float GetDistance(float x, float y, float x1, float y1)
        {
            return (float)Java.Lang.Math.Sqrt((x - x1) * (x - x1) + (y - y1) * (y - y1));
        }

        /// <summary>
        /// The framework calls this while drawing. While the Scroller runs, its absolute position
        /// is turned into the change since the previous frame and applied through DoScroll, whose
        /// Invalidate brings the next frame. On the first frame of a new animation, the change is
        /// measured from the Scroller's start position.
        /// </summary>
        public override void ComputeScroll()
        {
            if (mScroller.ComputeScrollOffset())
            {
                if (!scrolledLastFrame)
                {
                    lastX = mScroller.StartX;
                    lastY = mScroller.StartY;
                }

                int deltaX = mScroller.CurrX - lastX;
                int deltaY = mScroller.CurrY - lastY;

                lastX = mScroller.CurrX;
                lastY = mScroller.CurrY;

                DoScroll(deltaX, deltaY);

                scrolledLastFrame = true;
            }
            else
            {
                scrolledLastFrame = false;
            }
        }

        /// <summary>
        /// Marks the fling so DoScroll aligns vertically when it ends; ComputeScroll then plays out
        /// the Scroller positions.
        /// </summary>
        private void DoFling(int startX, int startY, int velocityX,
                     int velocityY, int minX, int maxX, int minY, int maxY)
        {
            isFlinging = true;
            mScroller.Fling(startX, startY, velocityX, velocityY, minX, maxX, minY, maxY);
            Invalidate();
        }

        /// <summary>
        /// Applies one scroll step: dx moves startTime and dy moves verticalShift. When no Scroller
        /// animation is running, as during a finger drag or on an animation's last frame, it ends a
        /// fling by aligning, ends an alignment, and checks whether a page or row switch is due.
        /// </summary>
        private void DoScroll(float dx, float dy)
        {
            // At the last page with content moved up, or at the first page with it moved down, the
            // step is dropped when the finger keeps heading past that end or when no finger is
            // tracked.
            if (verticalShift < 0 && firstCurveOnPage == cs.GetCount() - curvesPerPage)
            {
                if (GetOnePointerYDirection() > 0 || pointerOneEndYCoordinate == -1)
                {
                    return;
                }
            }
            if (verticalShift > 0 && firstCurveOnPage == 0)
            {
                if (GetOnePointerYDirection() < 0 || pointerOneEndYCoordinate == -1)
                {
                    return;
                }
            }
            if (cs.GetCount() == 0)
            {
                return;
            }
            // In row scrolling, overscroll past the first or last row is held to 90% of a row:
            // with 100 px rows, steps stop once the shift past the end exceeds 90 px.
            if (!enablePageSwipe && enableVerticalScroll)
            {
                int curveHeight = curveArea.Height() / curvesPerPage;
                if (firstCurveOnPage == 0 && dy < 0 && verticalShift > 0)
                {
                    if (Java.Lang.Math.Abs(verticalShift) > curveHeight * 9 / 10)
                    {
                        return;
                    }
                }

                if (firstCurveOnPage == cs.GetCount() - curvesPerPage || cs.GetCount() <= curvesPerPage)
                {
                    if (dy > 0 && verticalShift < 0)
                    {
                        if (Java.Lang.Math.Abs(verticalShift) > curveHeight * 9 / 10)
                        {
                            return;
                        }
                    }
                }
            }

            scrollingNow = true;

            // dx pixels times scrollStep, divided by curve 0's frequency, gives seconds; the
            // result is kept between 0 and curve 0's duration.
            startTime += dx * scrollStep / cs.GetCurve(0).GetFrequency();

            if (startTime < 0)
            {
                startTime = 0;
            }
            if (startTime > cs.GetCurve(0).GetDuration())
            {
                startTime = cs.GetCurve(0).GetDuration();
            }

            // GestureDetector distances are the previous position minus the current one, so a
            // finger moving up gives a positive dy and makes verticalShift negative.
            verticalShift -= (int)dy;

            if (mScroller.IsFinished)
            {
                if (isFlinging)
                {
                    isFlinging = false;
                    DoAlignVertically();
                }
                else
                {
                    isAligningNow = false;
                }

                TestPageSwitched();
            }

            Invalidate();
        }

        /// <summary>
        /// In page mode, a shift of a full view height moves firstCurveOnPage by curvesPerPage; in
        /// row mode, each whole row of shift moves it by one. With 100 px rows and a shift of -250,
        /// it moves two curves on and resets the shift to 0, dropping the remaining 50 px.
        /// </summary>
        private void TestPageSwitched()
        {
            int pageSwitch = 0;
            if (enablePageSwipe)
            {
                if (Java.Lang.Math.Abs(verticalShift) >= curveArea.Height())
                {
                    pageSwitch = curvesPerPage;
                }
            }
            else if (this.enableVerticalScroll)
            {
                int curveHeight = curveArea.Height() / curvesPerPage;
                pageSwitch = Java.Lang.Math.Abs(verticalShift) / curveHeight;
            }

            if (pageSwitch > 0)
            {
                if (verticalShift < 0)
                {
                    firstCurveOnPage += pageSwitch;
                }
                else
                {
                    firstCurveOnPage -= pageSwitch;
                }

                if (firstCurveOnPage < 0)
                {
                    firstCurveOnPage = 0;
                }
                // With fewer curves than curvesPerPage the first curve stays at 0.
                if (firstCurveOnPage > cs.GetCount() - curvesPerPage)
                {
                    firstCurveOnPage = System.Math.Max(0, cs.GetCount() - curvesPerPage);
                }

                verticalShift = 0;
                monitoringSubShift = 0;
            }
        }

        /// <summary>
        /// Settles the view after a drag or fling by animating verticalShift with the Scroller.
        /// Below the threshold, or when the shift points past the first or last page, it animates
        /// back to 0. Otherwise it animates on to a full view height, so TestPageSwitched switches
        /// the page at the end: with 600 px and a shift of -300, the animation adds +300 and the
        /// total reaches -600.
        /// </summary>
        private void DoAlignVertically()
        {
            TestPageSwitched();

            if (verticalShift == 0)
            {
                isAligningNow = false;
                Invalidate();
                return;
            }

            int shift;
            if (Java.Lang.Math.Abs(verticalShift) < (curveArea.Height() * pageSwitchThreshold))
            {
                shift = verticalShift;
            }
            else
            {
                if (verticalShift < 0 && firstCurveOnPage == cs.GetCount() - curvesPerPage)
                {
                    shift = verticalShift;
                }
                else if (verticalShift > 0 && firstCurveOnPage == 0)
                {
                    shift = verticalShift;
                }
                else
                {
                    shift = (int)(-1 * Java.Lang.Math.Signum(verticalShift)
                            * (curveArea.Height() - Java.Lang.Math.Abs(verticalShift)));
                }
            }

            if (shift != 0)
            {
                isAligningNow = true;
                mScroller.StartScroll(mScroller.CurrX, mScroller.CurrY,
                        0, shift, pageSwitchDuration);
            }

            Invalidate();
        }


        /// <summary>
        /// Scroller position on the last frame, so ComputeScroll passes only the change to
        /// DoScroll.
        /// </summary>
        int lastX;

        int lastY;

        /// <summary>
        /// False when no animation ran on the previous frame, which tells ComputeScroll to measure
        /// from the Scroller's start position.
        /// </summary>
        bool scrolledLastFrame;

        /// <summary>
        /// isFlinging lasts from DoFling until the fling's final frame. isAligningNow marks a
        /// running snap animation, which a new drag interrupts in OnScroll when vertical scroll is
        /// off.
        /// </summary>
        bool isFlinging = false;
        bool isAligningNow = false;

        /// <summary>
        /// Set by every scroll step, and cleared when the finger lifts and alignment starts.
        /// </summary>
        bool scrollingNow = false;

        Scroller mScroller;

        /// <summary>
        /// Flings move only time. The Scroller runs on x from 0 to the pixel width of curve 0's
        /// whole duration, with y fixed at 0 and the start at startTime in pixels. Velocity is
        /// negated so the content keeps moving with the finger. With xScale 25, 60 s and 63 points
        /// per cm, maxX is 9450.
        /// </summary>
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX,
                float velocityY)
        {
            if (monitoring)
            {
                return false;
            }

            if (!enableFlingScrolling)
            {
                return false;
            }

            // A vertical shift under 1 cm is cleared before the fling, which moves only along x.
            if (Java.Lang.Math.Abs(verticalShift) < pointsPerCmY)
            {
                verticalShift = 0;
            }

            int maxX = (int)(xScale * GetCurves().GetCurve(0).GetDuration() * pointsPerCmX / 10);
            int minY = 0;
            int maxY = 0;
            int minX = 0;
            int curXpos = (int)(startTime * xScale * pointsPerCmX / 10);
            int curYpos = 0;

            DoFling(curXpos, curYpos, (int)-velocityX, (int)-velocityY, minX, maxX, minY, maxY);

            return true;
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX,
                float distanceY)
        {
            if (lockPageSwipe)
            {
                return false;
            }

            if (monitoring && !enablePageSwipe && !enableVerticalScroll)
            {
                return false;
            }

            // Without page swipe or vertical scroll, a drag moves only time.
            if (!enablePageSwipe && !enableVerticalScroll)
            {
                distanceY = 0;
            }

            // If a snap animation is running and more than half the height has been dragged, the
            // page switch is committed now and verticalShift is re-expressed from the new page.
            // With 600 px and -400, firstCurveOnPage advances by curvesPerPage and verticalShift
            // becomes +200, so the screen does not jump. The animation then stops where it is.
            if (isAligningNow && !enableVerticalScroll)
            {
                if (Java.Lang.Math.Abs(verticalShift) > curveArea.Height() / 2)
                {
                    if (verticalShift < 0)
                    {
                        firstCurveOnPage += curvesPerPage;
                    }
                    else
                    {
                        firstCurveOnPage -= curvesPerPage;
                    }

                    if (firstCurveOnPage < 0)
                    {
                        firstCurveOnPage = 0;
                    }

                    if (firstCurveOnPage > cs.GetCount() - curvesPerPage)
                    {
                        firstCurveOnPage = cs.GetCount() - curvesPerPage;
                    }

                    verticalShift = (int)(Java.Lang.Math.Signum(verticalShift) * -1
                            * (curveArea.Height() - Java.Lang.Math.Abs(verticalShift)));
                }

                mScroller.FinalY = mScroller.CurrY;
                mScroller.AbortAnimation();
            }

            isAligningNow = false;
            DoScroll(distanceX, distanceY);

            return true;
        }

        /// <summary>
        /// A touch stops any fling or snap animation at its current position.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            if (!mScroller.IsFinished)
            {
                mScroller.ForceFinished(true);
            }

            return true;
        }

        /// <summary>
        /// Long press, show press and tap are not handled; OnSingleTapUp reports the tap as not
        /// consumed.
        /// </summary>
        public void OnLongPress(MotionEvent e)
        {
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }
    }
}
