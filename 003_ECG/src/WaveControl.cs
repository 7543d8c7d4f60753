/*
 * Draws one ECG lead as a WPF user control. The control shows a wave path, a guide shape, a start
 * line, a label and time stamp, and marks for events, PQRST positions, RR intervals, pacemaker
 * ticks, user events and arrhythmia events. DrawData queues samples as points in unscaled units
 * and rebuilds a frozen path from the whole queue. It hands that path to waveForm with
 * _transformGroup, which applies the speed and gain scales and moves the result to ZeroPoint.
 * Resizing, DPI changes and Speed or Gain assignments run ChangeScale, which first calls Clear, so
 * queued points are dropped and the per-sample constants are recomputed. Marker data is stored by
 * the Draw*, Set* and Focus* methods and painted in OnRender, and the event labels go through the
 * same _transformGroup.
 */
using Database;
using ECG.FileFormat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ECG
{
    public partial class WaveControl : UserControl, System.Windows.Markup.IComponentConnector
    {

        #region ** constructors **

        /// <summary>
        /// Takes the grid cell size from the control's current DPI and uses an auto-gain
        /// denominator of 1. The sample constants and _transformGroup stay unset until ChangeScale
        /// runs.
        /// </summary>
        public WaveControl()
        {
            InitializeComponent();
            MakeUnitGuideLine();
            _unitRect = CommonLibs.Utils.GetUnitGrid(VisualTreeHelper.GetDpi(this));

            AutoGainDenominator = 1.0;

        }

        /// <summary>
        /// Lets the caller supply the grid cell size and auto-gain denominator directly instead of
        /// deriving the cell from DPI.
        /// </summary>
        public WaveControl(Rect rect, double denominator)
        {
            InitializeComponent();
            _unitRect = rect;

            AutoGainDenominator = denominator;

            MakeUnitGuideLine();
        }

        /// <summary>
        /// Size of one grid cell in device-independent pixels. Most positions in the control are
        /// multiples of its Width and Height.
        /// </summary>
        private Rect _unitRect;
        private readonly Point _originPt = new Point(0.0, 0.0);
        /// <summary>
        /// Step outline in grid units. Negative y points upward, and MakeGuideLine scales it by
        /// _unitRect.
        /// </summary>
        private readonly PointCollection _guidePts = new PointCollection(7);
        /// <summary>
        /// Twenty points alternating between y -0.1 and 0.1 every 0.1 unit, forming a zigzag one
        /// cell wide.
        /// </summary>
        private readonly PointCollection _warpPts = new PointCollection(18);
        /// <summary>
        /// Wave points shared by DrawData and DrawData2. Clear empties the queue and the sweep code
        /// trims it.
        /// </summary>
        private readonly Queue<Point> _points = new Queue<Point>();

        private void MakeUnitGuideLine()
        {
            // The edge at x 0.25 rises two cells to y -2, runs across to 1.25, drops through -1
            // back to 0 and ends at 1.5.
            _guidePts.Add(new Point(0.25, 0.0));
            _guidePts.Add(new Point(0.25, -2.0));
            _guidePts.Add(new Point(1.25, -2.0));
            _guidePts.Add(new Point(1.25, -1.0));
            _guidePts.Add(new Point(1.25, -1.0));
            _guidePts.Add(new Point(1.25, 0.0));
            _guidePts.Add(new Point(1.5, 0.0));

            _warpPts.Add(new Point(0.0, 0.1));
            _warpPts.Add(new Point(0.1, -0.1));
            _warpPts.Add(new Point(0.1, 0.1));
            _warpPts.Add(new Point(0.2, -0.1));
            _warpPts.Add(new Point(0.2, 0.1));
            _warpPts.Add(new Point(0.3, -0.1));
            _warpPts.Add(new Point(0.3, 0.1));
            _warpPts.Add(new Point(0.4, -0.1));
            _warpPts.Add(new Point(0.4, 0.1));
            _warpPts.Add(new Point(0.5, -0.1));
            _warpPts.Add(new Point(0.5, 0.1));
            _warpPts.Add(new Point(0.6, -0.1));
            _warpPts.Add(new Point(0.6, 0.1));
            _warpPts.Add(new Point(0.7, -0.1));
            _warpPts.Add(new Point(0.7, 0.1));
            _warpPts.Add(new Point(0.8, -0.1));
            _warpPts.Add(new Point(0.8, 0.1));
            _warpPts.Add(new Point(0.9, -0.1));
            _warpPts.Add(new Point(0.9, 0.1));
            _warpPts.Add(new Point(1.0, -0.1));

        }

        /// <summary>
        /// By the time Loaded fires, values set in markup are applied, so Guide, StartLine,
        /// ZeroPoint and the brushes read here hold their configured values.
        /// </summary>
        private void WaveControl_Loaded(object sender, RoutedEventArgs e)
        {
            MakeGuideLine();
            MakeStartLine();
            waveForm.Stroke = WaveBrush ?? Brushes.Black;
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            // Recomputes the grid cell for the new DPI before the guide and start line are rebuilt
            // from it.
            _unitRect = CommonLibs.Utils.GetUnitGrid(newDpi);
            MakeGuideLine();
            MakeStartLine();
            // Queued points were laid out on the old grid. ChangeScale drops them along with the
            // position and recomputes the sample spacing, count and transform for the new grid.
            ChangeScale();
        }

        #endregion

        #region ** guide & start line **

        /// <summary>
        /// Rebuilds the guide segments in pixels according to Guide. For a Guide value other than
        /// the three handled, the path is left empty after Clear. Its Transform is set separately
        /// by ChangeScale.
        /// </summary>
        public void MakeGuideLine()
        {
            waveGuide.Stroke = GuideBrush ?? Brushes.DimGray;
            guideLine.Clear();

            var width = _unitRect.Width;
            var height = _unitRect.Height;

            if (Guide == GuideSettings.Multi)
            {
                var unit = new Matrix(width, 0.0, 0.0, height, 0.0, 0.0);
                // Points 2 and 3 go through the shifted matrix, which moves them half a cell left.
                // With 40-pixel cells the top edge ends at x 30 instead of 50 and drops to -1
                // there. The line then runs at -1 to x 50 before returning to 0, giving a two-step
                // outline.
                var shifted = new Matrix(width, 0.0, 0.0, height, -0.5 * width, 0.0);
                // The first segment is unstroked, so it acts as a move to the origin.
                guideLine.Add(new LineSegment(_originPt * unit, false));
                guideLine.Add(new LineSegment(_guidePts[0] * unit, true));
                guideLine.Add(new LineSegment(_guidePts[1] * unit, true));
                guideLine.Add(new LineSegment(_guidePts[2] * shifted, true));
                guideLine.Add(new LineSegment(_guidePts[3] * shifted, true));
                guideLine.Add(new LineSegment(_guidePts[4] * unit, true));
                guideLine.Add(new LineSegment(_guidePts[5] * unit, true));
                guideLine.Add(new LineSegment(_guidePts[6] * unit, true));
                return;
            }

            if (Guide == GuideSettings.Single)
            {
                // Draws the full pulse, two cells high, from x 0.25 to 1.25 cells.
                var unit = new Matrix(width, 0.0, 0.0, height, 0.0, 0.0);
                guideLine.Add(new LineSegment(_originPt * unit, false));
                foreach (var pt in _guidePts)
                {
                    guideLine.Add(new LineSegment(pt * unit, true));
                }
            }
            else if (Guide == GuideSettings.Warp)
            {
                // The vertical scale includes AutoGainDenominator, so with a denominator of 2 the
                // zigzag spans ±0.2 cells.
                var warp = new Matrix(width, 0.0, 0.0, height * AutoGainDenominator, 0.0, 0.0);
                foreach (var pt in _warpPts)
                {
                    guideLine.Add(new LineSegment(pt * warp, true));
                }
            }
        }

        /// <summary>
        /// Places a vertical line at x 0 from two cells above to two cells below ZeroPoint.Y. For
        /// example, ZeroPoint.Y 3 with 40-pixel cells gives y 40 to 200. When StartLine is false
        /// the existing line and stroke are left as they are.
        /// </summary>
        public void MakeStartLine()
        {
            if (StartLine)
            {
                seperator.Stroke = StartLineBrush ?? Brushes.DimGray;
                startLineFigure.StartPoint = new Point(0.0, (ZeroPoint.Y - 2.0) * _unitRect.Height);
                startLine.Point = new Point(0.0, (ZeroPoint.Y + 2.0) * _unitRect.Height);
            }
        }

        #endregion

        #region ** rendering **

        private void RenderLabel(DrawingContext drawingContext)
        {
            if (Label == null)
            {
                return;
            }

            var ft = new FormattedText(Label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Arial"), 13, LabelBrush ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            Point pt;
            // A LabelPoint of (0,0) counts as unset. The label then goes to x 6 on ZeroPoint's
            // row, because the fallback matrix has a zero x scale. ZeroPoint (0.5, 3) with
            // 40-pixel cells gives (6, 120), while a LabelPoint of (1, 2) gives (46, 80).
            if (LabelPoint.X != 0.0 || LabelPoint.Y != 0.0)
            {
                pt = LabelPoint * new Matrix(_unitRect.Width, 0.0, 0.0, _unitRect.Height, 6.0, 0.0);
            }
            else
            {
                pt = ZeroPoint * new Matrix(0.0, 0.0, 0.0, _unitRect.Height, 6.0, 0.0);
            }

            drawingContext.DrawText(ft, pt);
        }

        private void RenderTimeStamp(DrawingContext drawingContext)
        {
            // The null-conditional comparison is false for null, so both null and empty time
            // stamps draw nothing.
            if (TimeStamp?.Length > 0)
            {
                var ft = new FormattedText(TimeStamp, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Arial"), 13, LabelBrush ?? Brushes.Black,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);

                var matrix = new Matrix(_unitRect.Width, 0.0, 0.0, _unitRect.Height, Margin.Left, 0.0);
                // The text sits above ZeroPoint by twice the gain scale in cells, and Margin.Left
                // is added to x. With gain scale 1 and ZeroPoint (0, 3) it lands at row 1, which
                // is y 40 for 40-pixel cells.
                var pt = new Point(ZeroPoint.X,
                    ZeroPoint.Y - CommonLibs.Utils.ScaleFrom(Gain, AutoGainDenominator) * 2.0);
                drawingContext.DrawText(ft, pt * matrix);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Overlays are drawn in this order, and later ones paint over earlier ones. A clip
            // pushed by one renderer stays in effect for the renderers after it.
            base.OnRender(drawingContext);
            RenderLabel(drawingContext);
            RenderTimeStamp(drawingContext);
            RenderECGEvents(drawingContext);
            RenderPQRST(drawingContext);
            RenderRRLines(drawingContext);
            RenderPaceMaker(drawingContext);
            RenderUserEvent(drawingContext);
            RenderArrythmiaEvent(drawingContext);
        }

        #endregion

        #region ** public properties **

        public static readonly DependencyProperty ZeroPointProperty
            = DependencyProperty.Register("ZeroPoint", typeof(Point), typeof(WaveControl));

        /// <summary>
        /// Baseline origin in grid cells. Changing it does not rebuild the transforms; that waits
        /// for the next ChangeScale.
        /// </summary>
        public Point ZeroPoint
        {
            get => (Point)GetValue(ZeroPointProperty);
            set => SetValue(ZeroPointProperty, value);
        }

        public static readonly DependencyProperty LabelPointProperty
            = DependencyProperty.Register("LabelPoint", typeof(Point), typeof(WaveControl));

        /// <summary>
        /// RenderLabel treats (0,0) as unset.
        /// </summary>
        public Point LabelPoint
        {
            get => (Point)GetValue(LabelPointProperty);
            set => SetValue(LabelPointProperty, value);
        }

        public static readonly DependencyProperty LabelProperty
            = DependencyProperty.Register("Label", typeof(string), typeof(WaveControl));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set
            {
                // The redraw runs only when code assigns through this setter. Bindings and styles
                // call SetValue directly and skip it.
                SetValue(LabelProperty, value);
                InvalidateVisual();
            }
        }

        public static readonly DependencyProperty LabelBrushProperty
            = DependencyProperty.Register("LabelBrush", typeof(SolidColorBrush), typeof(WaveControl));

        public SolidColorBrush LabelBrush
        {
            get => (SolidColorBrush)GetValue(LabelBrushProperty);
            set => SetValue(LabelBrushProperty, value);
        }

        public static readonly DependencyProperty TimeStampProperty
            = DependencyProperty.Register("TimeStamp", typeof(string), typeof(WaveControl));

        public string TimeStamp
        {
            get => (string)GetValue(TimeStampProperty);
            set
            {
                // As with Label, the redraw happens only on a direct assignment.
                SetValue(TimeStampProperty, value);
                InvalidateVisual();
            }
        }

        public static readonly DependencyProperty GuideProperty
            = DependencyProperty.Register("Guide", typeof(GuideSettings), typeof(WaveControl));

        /// <summary>
        /// Read only when MakeGuideLine runs, so a change shows after the next Loaded, DPI change
        /// or explicit call.
        /// </summary>
        public GuideSettings Guide
        {
            get => (GuideSettings)GetValue(GuideProperty);
            set => SetValue(GuideProperty, value);
        }

        public static readonly DependencyProperty GuideBrushProperty
            = DependencyProperty.Register("GuideBrush", typeof(SolidColorBrush), typeof(WaveControl));

        public SolidColorBrush GuideBrush
        {
            get => (SolidColorBrush)GetValue(GuideBrushProperty);
            set => SetValue(GuideBrushProperty, value);
        }

        public static readonly DependencyProperty StartLineProperty
            = DependencyProperty.Register("StartLine", typeof(bool), typeof(WaveControl));

        /// <summary>
        /// Read only by MakeStartLine.
        /// </summary>
        public bool StartLine
        {
            get => (bool)GetValue(StartLineProperty);
            set => SetValue(StartLineProperty, value);
        }

        public static readonly DependencyProperty StartLineBrushProperty
            = DependencyProperty.Register("StartLineBrush", typeof(SolidColorBrush), typeof(WaveControl));

        public SolidColorBrush StartLineBrush
        {
            get => (SolidColorBrush)GetValue(StartLineBrushProperty);
            set => SetValue(StartLineBrushProperty, value);
        }

        public static readonly DependencyProperty SpeedProperty
            = DependencyProperty.Register("Speed", typeof(CommonLibs.PaperSpeedEnum), typeof(WaveControl));

        public CommonLibs.PaperSpeedEnum Speed
        {
            get => (CommonLibs.PaperSpeedEnum)GetValue(SpeedProperty);
            set
            {
                // ChangeScale calls Clear before rebuilding the scale, so a new speed drops the
                // queued wave.
                SetValue(SpeedProperty, value);
                ChangeScale();
            }
        }

        public static readonly DependencyProperty GainProperty
            = DependencyProperty.Register("Gain", typeof(CommonLibs.SignalGainEnum), typeof(WaveControl));

        public CommonLibs.SignalGainEnum Gain
        {
            get => (CommonLibs.SignalGainEnum)GetValue(GainProperty);
            set
            {
                // Also drops queued points through ChangeScale.
                SetValue(GainProperty, value);
                ChangeScale();
            }
        }

        public static readonly DependencyProperty AutoGainProperty
            = DependencyProperty.Register("AotoGain", typeof(double), typeof(WaveControl));

        /// <summary>
        /// Passed to ScaleFrom together with Gain, and also stretches the Warp guide. Setting it
        /// does not call ChangeScale, so the wave transform picks it up at the next rebuild.
        /// </summary>
        public double AutoGainDenominator
        {
            get => (double)GetValue(AutoGainProperty);
            set => SetValue(AutoGainProperty, value);
        }

        public static readonly DependencyProperty WaveBrushProperty
            = DependencyProperty.Register("WaveBrush", typeof(SolidColorBrush), typeof(WaveControl));

        public SolidColorBrush WaveBrush
        {
            get => (SolidColorBrush)GetValue(WaveBrushProperty);
            set
            {
                // Loaded applies the brush only once, and this setter keeps later assignments in
                // sync. Assigning null leaves the wave without a stroke, because the Black
                // fallback exists only in Loaded.
                SetValue(WaveBrushProperty, value);
                waveForm.Stroke = value;
            }
        }

        //Event list
        public List<ECGEventData> Events { get; private set; }

        //PQRST Position array
        public int[] PQRSTPositions { get; private set; }

        //Event 표시용 작업 시작 시간
        public DateTime StartTime
        {
            // Set by DrawECGEvent. RenderECGEvents measures each event's offset from it.
            get;
            private set;
        }

        #endregion

        #region ** public implements **

        /// <summary>
        /// Sample index where the next block is written in sweep mode. It is reset to 0 by Clear
        /// and on wrap.
        /// </summary>
        private int _pos;
        /// <summary>
        /// Guards _points while DrawData2 updates it.
        /// </summary>
        private readonly object renderLock=new object();

        //* Draw data *
        // Y축 변환시 Vertical Scale 고려
        public void DrawData(int[] wave, bool sweep = true)
        {
            // Averages the block in groups of _dc, queues the points, trims the queue and advances
            // the sweep, then rebuilds the whole path. A call with only the array binds to the
            // one-parameter overload, so this overload runs only when sweep is passed. It needs
            // Clear to have set _dc, _dx, _dy and _posMax. An empty array returns before anything
            // changes.
            if (wave.Length == 0)
            {
                return;
            }

            //50 Hz / 500 Hz
            AverageExtraction(wave, _dc, out int[] avgs);

            for (var i = 0; i < avgs.Length; i++)
            {
                // The value 8192 becomes a -8192 marker instead of being scaled, so the path
                // builder can leave its segments unstroked. Other values become -value × _dy. With
                // 40-pixel cells _dy is 0.08, so 500 maps to -40, one cell up before the gain
                // scale.
                var y = avgs[i] == 8192 ? -8192 : 0 - avgs[i] * _dy;
                // x is the sample position times _dx, a hundredth of a cell. With 40-pixel cells,
                // sample 250 sits at x 100 before the speed scale.
                _points.Enqueue(new Point((_pos + i) * _dx, y));
            }

            //_points를 settuing 바퀴수만큼 관리하지 않으면
            //메모리를 차지하다 가비지 컬렉션되어 느려짐
            if (sweep && _posMax > 0)
            {
                // The loop bound is re-read after each Dequeue while Count shrinks, so the loop
                // removes about half of the initial excess plus five blocks. For example, Count
                // 1050, _posMax 1000 and 10 new samples give a bound of 100, which falls until it
                // meets i after 50 removals.
                if (_points.Count > _posMax)
                {
                    for (var i = 0; i < _points.Count - _posMax + avgs.Length * 5; i++)
                    {
                        _points.Dequeue();
                    }
                }

                // When sweep is false, neither trimming nor this advance happens, and new points
                // reuse the same x positions.
                _pos += avgs.Length;
                if (_pos >= _posMax)
                {
                    // Points further right from before the wrap stay queued until trimming removes
                    // them. TurnOver is raised after the reset.
                    _pos = 0;
                    TurnOver?.Invoke();
                }
            }

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                var points = _points.ToArray();
                // The figure starts at the oldest queued point.
                context.BeginFigure(points[0], false, false);
                //first point is ignored
                for (var i = _dc; i < points.Length; i += _dc)
                {
                    // Stepping by _dc visits the first entry of each block, where
                    // AverageExtraction writes the mean, as long as the queue holds whole blocks
                    // from its start. A segment is stroked only if x does not go backwards and
                    // neither end is the marker. As a result, the jump from the right edge back to
                    // x 0 after a wrap is not drawn.
                    bool iscontract = points[i - _dc].X <= points[i].X
                                      && points[i].Y != -8192
                                      && points[i - _dc].Y != -8192;

                    context.LineTo(points[i], iscontract, false);
                    // Largest unscaled x drawn so far. RenderPQRST hides markers beyond it, and
                    // only ClearWave resets it.
                    _dataMaxX = Math.Max(_dataMaxX, points[i].X);
                }
            }
            // The path stays in sample units and refers to the TransformGroup current at this
            // call. ChangeScale creates a new group later, so older paths keep the old one.
            geometry.Transform = _transformGroup;

            geometry.Freeze();
            waveForm.Data = geometry;
        }

        /// <summary>
        /// Draws every sample without averaging, trimming or moving _pos. Each call therefore
        /// appends points starting at the same x as the previous call, and the queue keeps them all
        /// until Clear. Segments are stroked between any two non-marker points, with no check on x
        /// order.
        /// </summary>
        public void DrawData(int[] wave)
        {
            if (wave.Length == 0)
            {
                return;
            }

            for (var i = 0; i < wave.Length; i++)
            {
                var y = wave[i] == 8192 ? -8192 : 0 - wave[i] * _dy;
                _points.Enqueue(new Point((_pos + i) * _dx, y));
            }

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                var points = _points.ToArray();
                context.BeginFigure(points[0], false, false);
                //first point is ignored
                for (var i = 1; i < points.Length; ++i)
                {
                    context.LineTo(points[i],
                        points[i].Y != -8192 && points[i - 1].Y != -8192,
                        false);
                    _dataMaxX = Math.Max(_dataMaxX, points[i].X);

                }
            }
            geometry.Transform = _transformGroup;

            geometry.Freeze();
            waveForm.Data = geometry;
        }

        /// <summary>
        /// 스와이핑 파형 
        /// </summary>
        /// <param name="wave"></param>
        public void DrawData2(int[] wave, bool sweep=true)
        {

            // Queues a block in window pixels rather than sample units. The ZeroPoint offset is
            // added here, and x spacing comes from SamplesFrom(Speed) per cell. y uses _dy without
            // the gain scale. It builds no geometry and leaves waveForm unchanged, and it trims
            // and wraps by the same rules as the sweeping DrawData.
            if (wave.Length == 0)
                return;

            //화면에 그려져 있는 ZeroPoint 지점 좌표
            var origin_pt_x = ZeroPoint.X * _unitRect.Width;
            var origin_pt_y = ZeroPoint.Y * _unitRect.Height;

            var adc_data_len = wave.Length;                 //adc로 들어오는 수신 파형 팩의 데이터 길이

            // Cell width divided by the sample count for the current speed; for example, 40 / 200
            // gives 0.2 pixels per sample.
            var dx = _unitRect.Width / CommonLibs.Utils.SamplesFrom(Speed);

            //Draw 해야할 Points 의 Y축 계산
            lock(renderLock)
            {
                // The whole enqueue-and-trim step runs under renderLock, so code holding the same
                // lock never sees the queue mid-update.
                for (var i = 0; i < adc_data_len; i++)
                {
                    var y = wave[i] == 8192 ? -8192 : 0 - wave[i] * _dy + origin_pt_y;
                    _points.Enqueue(new Point((_pos + i) * dx + origin_pt_x, y));
                }

                //Queue를 설정된 바퀴수만큼 관리하지 않으면 메모리를 차지하다 가비지 컬렉션되어 느려짐
                if (sweep && _posMax > 0)
                {
                    if (_points.Count > _posMax)
                    {
                        for (var i = 0; i < _points.Count - _posMax + wave.Length * 5; i++)
                        {
                            _points.Dequeue();
                        }
                    }

                    _pos += wave.Length;
                    if (_pos >= _posMax)
                    {
                        _pos = 0;
                        TurnOver?.Invoke();
                    }
                }
            }
        }

        public delegate void TurnOverHandler();

        /// <summary>
        /// Raised synchronously on the calling thread each time the sweep position wraps to 0.
        /// </summary>
        public event TurnOverHandler TurnOver;

        /// <summary>
        /// Sweep length in samples for the current DPI, width, ZeroPoint.X and Speed. A value of 0
        /// turns off trimming and wrapping.
        /// </summary>
        private int _posMax;
        /// <summary>
        /// Last width reported by SizeChanged; Clear uses it to size the sweep.
        /// </summary>
        private double _controlWidth;
        /// <summary>
        /// Pixels per sample along x before speed scaling (cell width / 100).
        /// </summary>
        private double _dx;
        /// <summary>
        /// Pixels per count along y before gain scaling, so 1000 counts span two cells.
        /// </summary>
        private double _dy;
        /// <summary>
        /// Averaging block size from DownRate(Speed). A value of 1 uses samples as they are.
        /// </summary>
        private int _dc;
        private double _dataMaxX;

        /// <summary>
        /// Average data extraction
        /// </summary>
        /// <param name="wave">50Hz signal</param>
        /// <param name="dc">Average data count</param>
        /// <param name="avgs">The Average output</param>
        private void AverageExtraction(int[] wave, int dc, out int[] avgs)
        {
            // The output has the input's length. Each block of dc samples is copied, then its
            // first slot is overwritten with the integer mean, or with 8192 if any sample in the
            // block is 8192. With dc 2, [10, 20, 30, 8192] becomes [15, 20, 8192, 8192]. Samples
            // after the last full block stay 0.
            avgs = new int[wave.Length];
            //No averaging
            if (dc == 1)
            {
                Buffer.BlockCopy(wave, 0, avgs, 0, wave.Length * sizeof(int));
                return;
            }

            var len = wave.Length / dc;
            for (var i = 0; i < len; i++)
            {
                var sum = 0;
                var spk = false;
                for (var j = 0; j < dc; j++)
                {
                    var p = i * dc + j;
                    if (!spk)
                    {
                        spk = wave[p] == 8192;
                    }

                    avgs[p] = wave[p];
                    sum += wave[p];
                }

                avgs[i * dc] = spk ? 8192 : sum / dc;
            }
        }

        /// <summary>
        /// Min/Max feature extraction
        /// </summary>
        /// <param name="wave">1000Hz signal</param>
        /// <param name="interval">Data count per feature pair</param>
        /// <param name="feature">The Min/Max output</param>
        private void FeatureExtraction(int[] wave, int interval, out int[] feature)
        {
            // Reduces each block of interval samples to its minimum and maximum, written in the
            // order they occur. For example, interval 4 turns the block [3, 9, 1, 5] into [9, 1].
            // A trailing partial block is dropped, and interval 1 copies the input.
            var resultLength = wave.Length / interval;

            if (interval == 1)
            {
                feature = new int[wave.Length];
                Buffer.BlockCopy(wave, 0, feature, 0, wave.Length * sizeof(int));
                return;
            }

            feature = new int[resultLength * 2];

            for (var i = 0; i < resultLength; i++)
            {
                int min = wave[i * interval];
                int minPost = i * interval;
                int max = min, maxPost = minPost;
                for (var j = 0; j < interval; j++)
                {
                    if (min > wave[i * interval + j])
                    {
                        min = wave[i * interval + j];
                        minPost = i * interval + j;
                    }

                    if (max < wave[i * interval + j])
                    {
                        max = wave[i * interval + j];
                        maxPost = i * interval + j;
                    }

                    // A maximum of 8192 ends the block scan and writes 8192 for both values, so
                    // the marker survives the reduction.
                    if (max == 8192)
                    {
                        min = max;
                        break;
                    }
                }

                // When the maximum comes after the minimum the pair is (min, max). Equal
                // positions, as in a flat block, give (max, min).
                if (maxPost > minPost)
                {
                    feature[i * 2] = min;
                    feature[i * 2 + 1] = max;
                }
                else
                {
                    feature[i * 2] = max;
                    feature[i * 2 + 1] = min;
                }
            }
        }

        public void DrawPQRST(int[] positions, int offset)
        {
            // Modifies the caller's array in place and keeps a reference to it, so passing the
            // same array again shifts it twice.
            for (var i = 0; i < positions.Length; i++)
                positions[i] += offset;

            PQRSTPositions = positions;
            InvalidateVisual();
        }
        private void RenderPQRST(DrawingContext drawingContext)
        {
            // Draws one vertical line per position, from one cell above to one cell below the
            // baseline. The y scale is fixed at 1, so gain does not stretch the line.
            if (PQRSTPositions != null)
            {
                var pen = new Pen(LabelBrush, 1.0);
                var refresh = _unitRect.Width / 100.0;
                var waveOrigin_x = ZeroPoint.X * _unitRect.Width;
                var waveOrigin_y = ZeroPoint.Y * _unitRect.Height;
                var pqScale = new Matrix(CommonLibs.Utils.ScaleFrom(Speed), 0.0,
                    0.0, 1.0, waveOrigin_x, waveOrigin_y);

                //좌표가 마지막 기록 길이보다 작을 경우 표시.
                foreach (var position in PQRSTPositions)
                {
                    // Positions use the same hundredth-of-a-cell spacing as _dx and are compared
                    // with _dataMaxX, so only markers over wave already drawn appear. With
                    // 40-pixel cells, position 250 gives x 100 and shows once the wave passes x
                    // 100.
                    if (position * refresh < _dataMaxX)
                    {
                        var up = new Point(position * refresh, -_unitRect.Height);
                        var dn = new Point(position * refresh, _unitRect.Height);
                        drawingContext.DrawLine(pen, up * pqScale, dn * pqScale);
                    }
                }
            }
        }

        #endregion

        #region ** property change **

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each resize recomputes the sweep length and drops queued points through ChangeScale.
            _controlWidth = e.NewSize.Width;
            ChangeScale();
        }

        /// <summary>
        /// Null until the first ChangeScale. The event renderers call Transform on it, so a resize,
        /// DPI change or Speed or Gain assignment must come first.
        /// </summary>
        private TransformGroup _transformGroup;

        // " _wavePt (Position(index), waveform value) -> _transformGroup -> window coordinate "
        private void ChangeScale()
        {
            // Clear runs first so that _posMax, _dc, _dx and _dy match the new settings before new
            // data is queued. The scale is applied before the translation, so the ZeroPoint offset
            // stays in plain pixels. For example, speed scale 2 and gain scale 1.5 turn point (10,
            // -5) into (20, -7.5) plus the origin.
            Clear();

            var origin_x = ZeroPoint.X * _unitRect.Width;
            var origin_y = ZeroPoint.Y * _unitRect.Height;

            _transformGroup = new TransformGroup();
            var scale = new ScaleTransform(CommonLibs.Utils.ScaleFrom(Speed), CommonLibs.Utils.ScaleFrom(Gain, AutoGainDenominator));
            _transformGroup.Children.Add(scale);
            _transformGroup.Children.Add(new TranslateTransform(origin_x, origin_y));

            // The guide shares the scale but moves only vertically, so it starts at the left edge
            // rather than at ZeroPoint.X.
            var guideTransform = new TransformGroup();
            guideTransform.Children.Add(scale);
            guideTransform.Children.Add(new TranslateTransform(0, origin_y));
            waveGuide.Data.Transform = guideTransform;
        }

        #endregion

        #region ** ECG Events control **

        //ECG Control에 메서드로 호출되면서, Vital Signal의 Time scale의 TimeSpan 과 함께 설정
        public void DrawECGEvent(DateTime startTime, List<ECGEventData> list)
        {
            // Keeps the list reference and start time. A null or empty list skips the redraw, so
            // labels already painted stay until something else invalidates the control.
            StartTime = startTime;
            Events = list;
            if (Events != null && Events.Count > 0)
            {
                InvalidateVisual();
            }
        }

        private void RenderECGEvents(DrawingContext drawingContext)
        {
            if(Events == null)
            {
                return;
            }

            //ECG Event를 벗어 날 경우 Clip
            drawingContext.PushClip(new RectangleGeometry(new Rect(RenderSize)));


            // Event의 Timestamp와 표시 시간 간격(5초)를 이용해 좌표 변환
            foreach (var ecg in Events)
            {
                // Each event sits at its seconds since StartTime × 5 cells before the speed scale;
                // with 40-pixel cells, 2 s gives x 400. The y of -3 cells is also multiplied by
                // the gain scale during the transform.
                var timeSpan = ecg.TimeStamp - StartTime;

                double x = timeSpan.TotalSeconds * 5 * _unitRect.Width;

                var pt = new Point(x, -3.0 * _unitRect.Height);

                // The focused event is matched by its exact timestamp.
                var color = _focusedEventStamp == ecg.TimeStamp ? Brushes.GhostWhite : Brushes.CornflowerBlue;

                //배경 설정에 따라 포커스 레이블 색상 변경
                if (color == Brushes.GhostWhite && Properties.Settings.Default.displayBackground == (int)CommonLibs.BackgroundThemeEnum.Grid)
                {
                    color = Brushes.Black;
                }

                var text = ecg.UserEvent;
                // Codes below 15 get their diagnosis label, and any other code shows "!".
                if (ecg.ArrythmiaEvent < 15) //ShumaCLRLib.AutoDiagnosis.DIAG_NOISE 15
                {
                    text = CommonLibs.Utils.DiagnosisLabelFrom((CommonLibs.ArrythmiaEnum)ecg.ArrythmiaEvent);
                }
                else
                {
                    text = "!";
                }

                var ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                    14, color, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                var fmpt = _transformGroup.Transform(pt);

                // A label that would run past the right edge moves left so that it ends exactly at
                // the edge.
                if(fmpt.X + ft.Width  > RenderSize.Width)
                {
                    fmpt.X = RenderSize.Width - ft.Width;
                }

                drawingContext.DrawText(ft, fmpt);
            }
        }

        public void Clear()
        {
            // Resets the write position and queue, then recomputes the per-sample constants. These
            // fields hold zero until the first call. waveForm.Data and _dataMaxX are left alone,
            // so the last path stays visible.
            _pos = 0;
            _points.Clear();
            _posMax = CommonLibs.Utils.GetDataCountBy(
                VisualTreeHelper.GetDpi(this), _controlWidth, ZeroPoint.X, Speed);
            _dc = CommonLibs.Utils.DownRate(Speed);
            _dx = _unitRect.Width / 100;
            _dy = _unitRect.Height * 2 / 1000;
        }

        public void ClearWave()
        {
            // Also empties the visible path and resets _dataMaxX, which hides every PQRST marker
            // until new data passes their positions.
            Clear();
            waveForm.Data = new StreamGeometry();
            _dataMaxX = 0;
        }

        private DateTime? _focusedEventStamp;

        public void FocusEvent(DateTime stamp)
        {
            // The stamp is kept even without events, but a redraw is requested only when Events is
            // set.
            _focusedEventStamp = stamp;
            if (Events != null)
            {
                InvalidateVisual();
            }
        }

        public void ClearFocusEvent()
        {
            // Redraws only if a focus was set.
            if (_focusedEventStamp != null)
            {
                _focusedEventStamp = null;
                InvalidateVisual();
            }
        }

        #endregion

        #region ** RR Interval **

        /// <summary>
        /// Plain properties with no redraw on change; RenderRRLines reads them at the next render.
        /// </summary>
        public int RROffset { get; set; }
        public int RRLength { get; set; }
        public int RRHeight { get; set; }

        private void RenderRRLines(DrawingContext drawingContext)
        {
            if (RROffset > 0 && RRLength > 0)
            {
                double refresh = _unitRect.Width / 100.0 * CommonLibs.Utils.ScaleFrom(Speed);

                // x = width / len * scale * interval
                double xdiff = RRLength * refresh;

                // The first line is RROffset samples right of ZeroPoint. Lines then repeat every
                // RRLength up to ActualWidth. Each runs from RRHeight - 2 cells above the baseline
                // to two cells below, so RRHeight 4 gives a line four cells tall.
                double waveOrignX = ZeroPoint.X * _unitRect.Width + RROffset * refresh;
                double top = (ZeroPoint.Y - (RRHeight - 2)) * _unitRect.Height;
                double bot = (ZeroPoint.Y + 2) * _unitRect.Height;

                var pen = new Pen(Brushes.Blue, 0.8);

                for (var x = waveOrignX; x < ActualWidth; x += xdiff)
                {
                    //waveform은 Canvas의 Matrix 조건으로 그려지고 여기서는 waveform과 관계없는 좌표가 계산되어 그려짐.
                    drawingContext.DrawLine(pen, new Point(x, top), new Point(x, bot));
                }
            }
        }

        #endregion

        #region ** Pacemaker **

        /// <summary>
        /// Sample positions from GetIndexesFrom. It stays null until DrawPaceMaker receives a
        /// non-null array.
        /// </summary>
        private List<int> _paceMakersPos = null;

        public void DrawPaceMaker(bool[] paces)
        {
            // A null array is ignored and the previous marks stay.
            if (paces != null)
            {
                _paceMakersPos = CommonLibs.Utils.GetIndexesFrom(paces, 20);
                InvalidateVisual();
            }
        }

        private void RenderPaceMaker(DrawingContext drawingContext)
        {
            if (_paceMakersPos == null)
            {
                return;
            }

            var pen = new Pen(LabelBrush, 1);
            var refresh = _unitRect.Width / 100.0;
            var waveOrigin_x = ZeroPoint.X * _unitRect.Width;
            var waveOrigin_y = ZeroPoint.Y * _unitRect.Height;
            // Each mark is a tick from one cell to half a cell above the baseline, scaled by both
            // speed and gain. Unlike PQRST markers, these are drawn whether or not the wave has
            // reached them.
            var pqScale = new Matrix(CommonLibs.Utils.ScaleFrom(Speed), 0,
                0, CommonLibs.Utils.ScaleFrom(Gain, AutoGainDenominator),
                waveOrigin_x, waveOrigin_y);

            foreach (var position in _paceMakersPos)
            {
                var up = new Point(position * refresh, -_unitRect.Height);
                var dn = new Point(position * refresh, -_unitRect.Height * 0.5);
                drawingContext.DrawLine(pen, up * pqScale, dn * pqScale);
            }
        }

        #endregion

        #region User Event

        private LongtermUserEvent _userEvent = null;

        //UserEvent focused Index
        private int _userFocusIndex = -1;

        /// <summary>
        /// The argument is compared with the values in Index, not with positions in the list.
        /// </summary>
        public void SetUserEventFocus(int index)
        {
            _userFocusIndex = index;
            InvalidateVisual();
        }

        public void DrawUserEvent(LongtermUserEvent evnt)
        {
            // A null argument is ignored and the current events stay.
            if (evnt != null)
            {
                _userEvent = evnt;
                InvalidateVisual();
            }
        }

        private void RenderUserEvent(DrawingContext drawingContext)
        {
            if (_userEvent == null)
                return;

            //_Event를 벗어 날 경우 Clip
            drawingContext.PushClip(new RectangleGeometry(new Rect(RenderSize)));

            // Each mark sits at Index / 500 × 5 cells before the speed scale; with 40-pixel cells,
            // index 1000 gives x 400. Its row of -2.5 cells is half a cell below the other event
            // labels.
            for (var i = 0; i < _userEvent.Count; i++)
            {
                double x = _userEvent.Index[i] / 500 * 5 * _unitRect.Width;
                var pt = new Point(x, -2.5 * _unitRect.Height);

                //Focus지점의 UserEvent 마크와 인덱스로 검색하여 해당 index의 Brush 색상을 변경
                var color = _userFocusIndex == _userEvent.Index[i] ? Brushes.LimeGreen : LabelBrush;

                //배경 설정에 따라 포커스 레이블 색상 변경
                if (color == Brushes.LimeGreen && Properties.Settings.Default.displayBackground == (int)CommonLibs.BackgroundThemeEnum.Black)
                {
                    color = Brushes.GhostWhite;
                }

                //사용자 이벤트 라벨 
                //사용자 이벤트는 !로 표시
                var text = "!";

                var ft = new FormattedText(text,
                    CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Arial"),
                    FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                    14, color, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                // Uses the wave's transform, so marks move with speed, gain and ZeroPoint.
                var fmpt = _transformGroup.Transform(pt);

                if(fmpt.X + ft.Width > RenderSize.Width)
                {
                    fmpt.X = RenderSize.Width - ft.Width;
                }

                drawingContext.DrawText(ft, fmpt);
            }
        }
        #endregion

        #region Arrythmia Event

        private LongtermArrythmiaEvent _arrythmiaEvent = null;

        //ArrythmiaEvent focused Index
        private int _arrythmiaFocusIndex = -1;

        //로그 리스트 클릭 시 선택색상 1개만 변경 기능 위한 처리.
        public void SetArrythmiaEventFocus(int index)
        {
            // The argument is compared with Index values, so only the label whose index matches
            // turns LimeGreen.
            _arrythmiaFocusIndex = index;
            InvalidateVisual();
        }

        public void DrawArrythmiaEvent(LongtermArrythmiaEvent evnt)
        {
            // A null argument is ignored.
            if (evnt != null)
            {
                _arrythmiaEvent = evnt;
                InvalidateVisual();
            }
        }

        private void RenderArrythmiaEvent(DrawingContext drawingContext)
        {
            if (_arrythmiaEvent == null)
                return;

            //_Event를 벗어 날 경우 Clip
            drawingContext.PushClip(new RectangleGeometry(new Rect(RenderSize)));

            //앞 라벨의 끝 위치 기억
            double _before_x = 0.0f;

            // Labels go at Index / 500 × 5 cells on the -3 row, like ECG events. A label whose
            // left edge falls before the end of the previous label drops to -2.5 cells. That is
            // the only alternate row, so a third overlapping label also lands there.
            for (var i = 0; i < _arrythmiaEvent.Count; i++)
            {
                double x = _arrythmiaEvent.Index[i] / 500 * 5 * _unitRect.Width;
                var pt = new Point(x, -3 * _unitRect.Height);

                //부정맥 라벨
                string text = "!";
                // Codes below 15 show their diagnosis label, and others keep "!".
                var arr_code = (CommonLibs.ArrythmiaEnum)_arrythmiaEvent.Code[i];
                if ((int)arr_code < 15) //ShumaCLRLib.AutoDiagnosis.DIAG_NOISE 15
                {
                    text = CommonLibs.Utils.DiagnosisLabelFrom(arr_code);
                }

                //Focus지점의 ArrythmiaEvent 마크와 인덱스로 검색하여 해당 index의 Brush 색상을 변경
                var color = _arrythmiaFocusIndex == _arrythmiaEvent.Index[i] ? Brushes.LimeGreen : LabelBrush;

                //배경 설정에 따라 포커스 레이블 색상 변경
                if (color == Brushes.LimeGreen && Properties.Settings.Default.displayBackground == (int)CommonLibs.BackgroundThemeEnum.Black)
                {
                    color = Brushes.GhostWhite;
                }

                var ft = new FormattedText(text,
                    CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Arial"),
                    FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                    14, color, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                var fmpt = _transformGroup.Transform(pt);

                if(fmpt.X + ft.Width > RenderSize.Width)
                {
                    fmpt.X = RenderSize.Width - ft.Width;
                }

                //라벨 겹칠경우 Y축 오프셋을 이동하여 처리
                if (fmpt.X < _before_x)
                {
                    // The point goes through the transform again so the gain scale also applies to
                    // the lower row.
                    pt.Y = -2.5 * _unitRect.Height;
                    fmpt = _transformGroup.Transform(pt);
                }

                // The end of this label, after any shift, becomes the overlap limit for the next
                // label.
                _before_x = fmpt.X + ft.Width;
                drawingContext.DrawText(ft, fmpt);
            }
        }



        #endregion
    }
}
