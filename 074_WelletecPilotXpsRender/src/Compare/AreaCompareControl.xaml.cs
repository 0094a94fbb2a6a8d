/*
 * Draws an adjustable rectangle over a document page and reports it in page units. The four corner
 * thumbs keep the rectangle's corners, and scaleTransform maps page units to view pixels. One
 * constructor shows an existing rectangle. The other starts at a mouse position and, until
 * StopResize, drags point3 with the mouse; a left click or a long enough drag ends it, and a right
 * click raises ResizeCancelled. The move thumb shifts the whole rectangle inside the page,
 * snapping to a target given by SetSnap. RectResized fires during changes and ResizeCompleted at
 * their end.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.AreaCalculation;
using Welletec.Pilot.XpsRender.Adorners;

namespace Welletec.Pilot.XpsRender.Compare
{
    public partial class AreaCompareControl : UserControl, IDisposable
    {
        /// <summary>
        /// Mouse positions are read relative to this view; SetPageView can replace it.
        /// </summary>
        private DocumentPageView _pageView;
        /// <summary>
        /// Page size in page units, set once in the constructor and used to keep a moved rectangle
        /// on the page.
        /// </summary>
        private readonly Size _pageSize;
        /// <summary>
        /// True only between the creating constructor and StopResize; while set, the move thumb
        /// stays hidden.
        /// </summary>
        private bool _isCreating;
        private bool _canMove;
        private bool _isMoving;
        /// <summary>
        /// Unsnapped, clamped position of the rectangle during a move; _dragStartRect and
        /// _dragStartMouse are the snapshot taken when the move began.
        /// </summary>
        private Rect _dragRect;
        private Rect _dragStartRect;
        private Point _dragStartMouse;
        /// <summary>
        /// Snap target, set by SetSnap and cleared at the start and end of each move.
        /// </summary>
        private Rect? _snapRect;
        /// <summary>
        /// Screen pixels; SnapRadius converts it to page units.
        /// </summary>
        private const double SNAP_RADIUS = 12;
        private Point _createStart;
        /// <summary>
        /// Screen pixels a create drag must cover before mouse-up finishes it.
        /// </summary>
        private const double MIN_DRAG_DISTANCE = 5d;
        private const double MOVE_HANDLE_GAP = 5d;
        private const double OFFSET_TEXT_GAP = 3d;
        private const string MOVE_CURSOR = "Welletec.Pilot.XpsRender.Resources.compareAreaMove.cur";
        /// <summary>
        /// Thumb size in screen pixels; PointSize gives the same size in page units.
        /// </summary>
        private const int POINT_SIZE = 8;

        public event EventHandler<RectEventArgs> RectResized;
        public event EventHandler<RectEventArgs> ResizeCompleted;
        public event EventHandler ResizeCancelled;

        public Rect GetCompareRect()
        {
            Rect result = Rect.Empty;
            Dispatcher.RunSync(() => result = GetRect());
            return result;
        }

        /// <summary>
        /// Uses the point1/point2 centers for X and the point1/point4 centers for Y. Min and Abs
        /// keep the result valid when the corners cross: point1 X 100, point2 X 40, point1 Y 50,
        /// point4 Y 20 gives left 40, top 20, width 60, height 30.
        /// </summary>
        private Rect GetRect()
        {
            var left = Math.Min(point1.CenterX, point2.CenterX);
            var top = Math.Min(point1.CenterY, point4.CenterY);
            var width = Math.Abs(point1.CenterX - point2.CenterX);
            var height = Math.Abs(point1.CenterY - point4.CenterY);

            return new Rect(new Point(left, top), new Size(width, height));
        }

        /// <summary>
        /// Each corner move also moves the corners that share its X or Y. So setting point1 (X with
        /// point4, Y with point2) and then point3 (X with point2, Y with point4) places all four
        /// corners, bypassing the no-crossing limits.
        /// </summary>
        public void SetRect(Rect rect)
        {
            SetPointPosition(point1, rect.TopLeft, hasNoLimit: true);
            SetPointPosition(point3, rect.BottomRight, hasNoLimit: true);
        }

        public bool CanMove
        {
            get { return _canMove; }
            // Changing the flag shows or hides the move thumb at once.
            set
            {
                _canMove = value;
                UpdateDecorations();
            }
        }

        public void SetOffsetText(string text)
        {
            // A null or empty text hides the label instead of leaving an empty box.
            offsetText.Text = text ?? string.Empty;
            offsetText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            UpdateDecorations();
        }

        public void SetGhost(ImageSource ghost)
        {
            // The ghost image is shown only while a move is running, stretched over the current
            // rectangle.
            ghostImage.Source = ghost;
            UpdateDecorations();
        }

        private void UpdateDecorations()
        {
            if (moveThumb == null) return;
            var rect = GetRect();
            // The move thumb needs a rectangle of non-zero width and height and is never shown
            // while creating.
            var active = _canMove && !_isCreating && rect.Width > 0 && rect.Height > 0;

            moveThumb.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            ghostImage.Visibility = _isMoving && ghostImage.Source != null ? Visibility.Visible : Visibility.Collapsed;
            // The ghost lives on the scaled canvas, so it takes page units directly.
            Canvas.SetLeft(ghostImage, rect.X);
            Canvas.SetTop(ghostImage, rect.Y);
            ghostImage.Width = rect.Width;
            ghostImage.Height = rect.Height;

            // The thumb and the label are placed in screen units (rect times Scale), so a
            // non-positive scale would misplace them.
            if (Scale <= 0) return;
            var dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
            // The thumb sits above and left of the top-left corner. For example, X 100, Scale 1.5
            // and thumb width 16 give 150 - 16 - 5 = 129; at a DPI scale of 1.25 that is 161.25
            // device pixels, rounded to 161, which is 128.8.
            Canvas.SetLeft(moveThumb, RoundToPixels(rect.X * Scale - moveThumb.Width - MOVE_HANDLE_GAP, dpi));
            Canvas.SetTop(moveThumb, RoundToPixels(rect.Y * Scale - moveThumb.Height - MOVE_HANDLE_GAP, dpi));

            // the offset text is not scaled by the canvas transform, it has fixed size
            offsetText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(offsetText, Math.Round(rect.X * Scale));
            Canvas.SetTop(offsetText, Math.Round(rect.Y * Scale - offsetText.DesiredSize.Height - OFFSET_TEXT_GAP));
        }

        // Rounds a value (in device-independent units) to a whole number of device pixels
        private static double RoundToPixels(double value, double dpi)
        {
            return Math.Round(value * dpi) / dpi;
        }

        private void OnMoveDragStarted(object sender, DragStartedEventArgs e)
        {
            _isMoving = true;
            _dragStartRect = _dragRect = GetRect();
            // The mouse is read relative to the page view rather than taken from the thumb's own
            // deltas, so each delta measures the total offset since the start.
            _dragStartMouse = Mouse.GetPosition(_pageView);
            _snapRect = null;
            UpdateDecorations();
        }

        private void OnMoveDragDelta(object sender, DragDeltaEventArgs e)
        {
            var mouse = Mouse.GetPosition(_pageView);
            // Converts view pixels to page units.
            var offset = new Point((mouse.X - _dragStartMouse.X) / Scale,
                                   (mouse.Y - _dragStartMouse.Y) / Scale);
            var x = _dragStartRect.X + offset.X;
            var y = _dragStartRect.Y + offset.Y;
            // Clamps so the whole rectangle stays on the page. For example, start X 10 and a mouse
            // move of -30 px at Scale 2 gives 10 - 15 = -5, which becomes 0.
            x = Math.Max(0, Math.Min(x, _pageSize.Width - _dragStartRect.Width));
            y = Math.Max(0, Math.Min(y, _pageSize.Height - _dragStartRect.Height));
            _dragRect = new Rect(x, y, _dragStartRect.Width, _dragStartRect.Height);
            // force makes every mouse step redraw the rectangle and raise RectResized, even when
            // the position is unchanged.
            ShowDragPosition(true);
        }

        private void OnMoveDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _isMoving = false;
            _snapRect = null;
            ShowSnapped(false);
            UpdateDecorations();
            // Reports the final, possibly snapped, rectangle together with the unsnapped _dragRect
            // and the current snap radius.
            ResizeCompleted?.Invoke(this, new RectEventArgs(GetRect(), null, true, false, _dragRect, SnapRadius));
        }

        /// <summary>
        /// Sets the snap target while the area is being moved.
        /// </summary>
        public void SetSnap(Rect? snap)
        {
            // Calls outside a move are ignored. Without force, nothing is redrawn or raised unless
            // the shown rectangle changes.
            if (!_isMoving) return;
            _snapRect = snap;
            ShowDragPosition(false);
        }

        private double SnapRadius
        {
            // At Scale 2 the 12-pixel radius is 6 page units, so snapping feels the same at every
            // zoom level.
            get { return SNAP_RADIUS / Scale; }
        }

        private bool IsSnapped
        {
            get
            {
                // Holding Alt disables snapping. Only the top-left corners are compared, and both
                // X and Y must be within the radius.
                if (!_snapRect.HasValue || (Keyboard.Modifiers & ModifierKeys.Alt) != 0) return false;
                return Math.Abs(_snapRect.Value.X - _dragRect.X) <= SnapRadius &&
                       Math.Abs(_snapRect.Value.Y - _dragRect.Y) <= SnapRadius;
            }
        }

        private void ShowDragPosition(bool force)
        {
            var snapped = IsSnapped;
            // While snapped, the target rectangle replaces the dragged one, size included.
            var shown = snapped ? _snapRect.Value : _dragRect;
            ShowSnapped(snapped);
            if (!force && shown == GetRect()) return;
            SetRect(shown);
            RectResized?.Invoke(this, new RectEventArgs(GetRect(), null, true, false, _dragRect, SnapRadius));
        }

        /// <summary>
        /// The brush is frozen once and shared by every instance.
        /// </summary>
        private static readonly Brush SnappedFrameBrush = CreateFrozenBrush(Color.FromRgb(46, 158, 62));

        private static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Green frame while the rectangle is on the snap target, the usual red one otherwise.
        /// </summary>
        private void ShowSnapped(bool snapped)
        {
            var brush = snapped ? SnappedFrameBrush : Brushes.Red;
            // All four frame lines always share one color.
            leftLine.Stroke = topLine.Stroke = rightLine.Stroke = bottomLine.Stroke = brush;
        }

        public AreaCompareControl(DocumentPageView pageView, Rect rect)
        {
            _pageView = pageView;
            InitializeComponent();
            // This constructor takes the page size from the paginator, while the creating
            // constructor reads DocumentPage.Size.
            _pageSize = pageView.DocumentPaginator.GetPage(pageView.PageNumber).Size;

            // Runs before placing the corners so that PointSize and the thumb transforms match the
            // current zoom.
            OnScaleChanged(_pageView.RenderSize, _pageSize);

            // point1 is set first so that point3's checks against point4 and point2 compare with
            // the new coordinates.
            SetPointPosition(point1, rect.TopLeft);
            SetPointPosition(point3, rect.BottomRight);

            SetArrowCursors();
        }

        /// <summary>
        /// The position is in page-view pixels. Both corners start at the same page-unit point,
        /// giving a zero-size rectangle that mouse moves then stretch from point3.
        /// </summary>
        public AreaCompareControl(DocumentPageView pageView, Point position)
        {
            _pageView = pageView;

            InitializeComponent();

            _pageSize = new Size(_pageView.DocumentPage.Size.Width,
                _pageView.DocumentPage.Size.Height);
            _isCreating = true;
            OnScaleChanged(_pageView.RenderSize, _pageSize);
            var startPoint = position.Scale(Scale);
            _createStart = startPoint;
            SetPointPosition(point1, startPoint);

            SetPointPosition(point3, startPoint);
            // Mouse moves over the rectangle's own parts, the page view and the control all drag
            // point3, so the corner keeps following the mouse whichever element is under it.
            point1.MouseMove += PageViewOnMouseMove;
            leftLine.MouseMove += PageViewOnMouseMove;
            topLine.MouseMove += PageViewOnMouseMove;
            rightLine.MouseMove += PageViewOnMouseMove;
            bottomLine.MouseMove += PageViewOnMouseMove;
            _pageView.MouseMove += PageViewOnMouseMove;
            // A left press on the page or on point3 ends creation through StopResize.
            _pageView.PreviewMouseLeftButtonDown += PageViewOnMouseDown;

            _pageView.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            point3.PreviewMouseLeftButtonDown += PageViewOnMouseDown;
            point3.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;

            _pageView.SizeChanged += OnSizeChanged;
            this.MouseMove += PageViewOnMouseMove;
            this.PreviewMouseLeftButtonUp += OnCreateMouseUp;
            this.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
        }


        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Marking the event handled keeps a right click from reaching the page. Handlers stay
            // attached; whoever handles ResizeCancelled decides what happens next.
            mouseButtonEventArgs.Handled = true;
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            ResizeCancelled?.Invoke(this, EventArgs.Empty);
        }

        public void StopResize()
        {
            // Detaches every handler the creating constructor attached, leaving only the drag
            // handlers for later editing.
            point1.MouseMove -= PageViewOnMouseMove;
            leftLine.MouseMove -= PageViewOnMouseMove;
            topLine.MouseMove -= PageViewOnMouseMove;
            rightLine.MouseMove -= PageViewOnMouseMove;
            bottomLine.MouseMove -= PageViewOnMouseMove;
            _pageView.MouseMove -= PageViewOnMouseMove;
            _pageView.PreviewMouseLeftButtonDown -= PageViewOnMouseDown;
            _pageView.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            point3.PreviewMouseLeftButtonDown -= PageViewOnMouseDown;
            point3.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            this.MouseMove -= PageViewOnMouseMove;
            this.PreviewMouseLeftButtonUp -= OnCreateMouseUp;
            this.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            if (IsMouseCaptured)
                ReleaseMouseCapture();

            _isCreating = false;
            UpdateDecorations();
            SetArrowCursors();

            // Reports the rectangle after creation ends, with the move-related flag false.
            ResizeCompleted?.Invoke(this, new RectEventArgs(GetCompareRect(), null, false, false));
        }

        private void SetArrowCursors()
        {
            moveThumb.Cursor = PageCursor.LoadCursor(MOVE_CURSOR);
            point1.Cursor = Cursors.SizeNWSE;
            point2.Cursor = Cursors.SizeNESW;
            point3.Cursor = Cursors.SizeNWSE;
            point4.Cursor = Cursors.SizeNESW;
        }

        private void PageViewOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            StopResize();
        }

        private void OnCreateMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            var finishPoint = e.GetPosition(_pageView).Scale(Scale);
            // The distance is turned back into screen pixels. At Scale 2 a page distance of 2 is 4
            // px, below 5, so a plain click-release keeps creating until the next click.
            if (((finishPoint - _createStart).Length * Scale) < MIN_DRAG_DISTANCE)
                return;
            SetPointPosition(point3, finishPoint, hasNoLimit: true);
            StopResize();
        }

        public void BeginDrag()
        {
            // Subtree capture keeps mouse moves and the button release coming to this control and
            // its children while creating.
            Mouse.Capture(this, CaptureMode.SubTree);
        }
        private void PageViewOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            var point = mouseEventArgs.GetPosition(_pageView).Scale(Scale);
            // No limit here, so point3 may pass above or left of point1; GetRect normalises the
            // result.
            SetPointPosition(point3, point, hasNoLimit: true);
        }

        /// <summary>
        /// Each corner shares X with one neighbour and Y with another, and both are moved together.
        /// Unless hasNoLimit is set, a coordinate is applied only if it does not cross the opposite
        /// corner; a center of 0 counts as not yet placed. For example, moving point1 to X 120
        /// while point2 is at X 100 leaves X unchanged but may still apply Y.
        /// </summary>
        private void SetPointPosition(ThumbEx point, Point p, bool hasNoLimit = false)
        {
            if (point == null) return;
            List<ThumbEx> pointsWithEqualX = null;
            List<ThumbEx> pointsWithEqualY = null;

            if (Equals(point, point1))
            {
                if (hasNoLimit || p.X <= point2.CenterX || point2.CenterX == 0)
                {
                    pointsWithEqualX = new List<ThumbEx> { point1, point4 };
                }
                if (hasNoLimit || p.Y <= point4.CenterY || point4.CenterY == 0)
                {
                    pointsWithEqualY = new List<ThumbEx> { point1, point2 };
                }
            }

            if (Equals(point, point2))
            {
                if (hasNoLimit || p.X >= point1.CenterX)
                {
                    pointsWithEqualX = new List<ThumbEx> { point2, point3 };
                }
                if (hasNoLimit || p.Y <= point3.CenterY || point3.CenterY == 0)
                {
                    pointsWithEqualY = new List<ThumbEx> { point2, point1 };
                }
            }


            if (Equals(point, point3))
            {
                if (hasNoLimit || p.X >= point4.CenterX)
                {
                    pointsWithEqualX = new List<ThumbEx> { point3, point2 };
                }
                if (hasNoLimit || p.Y >= point2.CenterY)
                {
                    pointsWithEqualY = new List<ThumbEx> { point3, point4 };
                }
            }

            if (Equals(point, point4))
            {
                if (hasNoLimit || p.X <= point3.CenterX || point3.CenterX == 0)
                {
                    pointsWithEqualX = new List<ThumbEx> { point4, point1 };
                }
                if (hasNoLimit || p.Y >= point1.CenterY)
                {
                    pointsWithEqualY = new List<ThumbEx> { point4, point3 };
                }
            }

            if (pointsWithEqualX != null)
            {
                foreach (var thumbEx in pointsWithEqualX)
                {
                    // Centers the thumb. With POINT_SIZE 8 and Scale 2, PointSize is 4, so left is
                    // X - 2.
                    Canvas.SetLeft(thumbEx, p.X - PointSize / 2);
                    thumbEx.CenterX = p.X;
                }
            }
            if (pointsWithEqualY != null)
            {
                foreach (var thumbEx in pointsWithEqualY)
                {
                    Canvas.SetTop(thumbEx, p.Y - PointSize / 2);
                    thumbEx.CenterY = p.Y;
                }
            }
            UpdateDecorations();
        }

        /// <summary>
        /// Only the X scale is read; the transform is assumed uniform.
        /// </summary>
        private double Scale => scaleTransform.ScaleX;

        /// <summary>
        /// The thumbs carry an inverse transform, so this page-unit size shows as POINT_SIZE screen
        /// pixels.
        /// </summary>
        private double PointSize => POINT_SIZE / scaleTransform.ScaleX;

        public Visual Visual => this;

        public bool IsSelected { get; set; }
        public bool IsCreated { get; set; }

        public void SetPageView(DocumentPageView pageView)
        {
            // Moves the SizeChanged subscription to the new view so that zoom changes on it
            // rescale this control.
            if (_pageView != null)
                _pageView.SizeChanged -= OnSizeChanged;
            _pageView = pageView;
            _pageView.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnScaleChanged(e.NewSize, _pageSize);
        }

        private void OnScaleChanged(Size newSize, Size pageSize)
        {
            // Zero or negative sizes are ignored, which also keeps Scale from becoming zero in the
            // divisions below.
            if (newSize.Width <= 0 || newSize.Height <= 0 || pageSize.Width <= 0 || pageSize.Height <= 0) return;

            AdornerHelper.UpdateScaleTransform(newSize, pageSize, scaleTransform);

            // Dividing by Scale keeps the frame 2 screen pixels wide at any zoom.
            leftLine.StrokeThickness =
            topLine.StrokeThickness =
            rightLine.StrokeThickness =
            bottomLine.StrokeThickness = 2 / Scale;

            // Undoes the canvas scaling on the thumbs so their on-screen size stays fixed.
            var transform = new ScaleTransform(1 / Scale, 1 / Scale);

            ChangePointSize(transform, point1, point2, point3, point4);
            UpdateDecorations();
            
        }

        private void ChangePointSize(ScaleTransform transform, params ThumbEx[] points)
        {
            foreach (var point in points)
            {
                Canvas.SetLeft(point, point.CenterX - PointSize / 2);
                Canvas.SetTop(point, point.CenterY - PointSize / 2);
                point.RenderTransform = transform;
            }
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var point = sender as ThumbEx;
            if (point == null) return;
            // The thumb's change is converted to page units, clamped to the page by PlaceIn, and
            // applied with the no-crossing limits.
            var x = point.CenterX + e.HorizontalChange / Scale;
            var y = point.CenterY + e.VerticalChange / Scale;
            SetPointPosition(point, new Point(x, y).PlaceIn(_pageView));

            RectResized?.Invoke(this, new RectEventArgs(GetCompareRect(), null, false, false));
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            ResizeCompleted?.Invoke(this, new RectEventArgs(GetCompareRect(), null, false, false));
        }

        /// <summary>
        /// Detaches only the page-view handlers; handlers on the control's own elements go away
        /// with the control.
        /// </summary>
        public void Dispose()
        {
            if (_pageView != null)
            {
                _pageView.SizeChanged -= OnSizeChanged;
                _pageView.MouseMove -= PageViewOnMouseMove;
                _pageView.PreviewMouseLeftButtonDown -= PageViewOnMouseDown;
                _pageView.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            }
        }

    }

    public static class Extensions
    {
        /// <summary>
        /// Clamps each coordinate to the page range 0..size. Point is a struct, so the caller's
        /// value is not changed.
        /// </summary>
        public static Point PlaceIn(this Point point, DocumentPageView pageView)
        {
            if (point.X < 0)
                point.X = 0;
            if (point.X > pageView.DocumentPage.Size.Width)
                point.X = pageView.DocumentPage.Size.Width;
            if (point.Y < 0)
                point.Y = 0;
            if (point.Y > pageView.DocumentPage.Size.Height)
                point.Y = pageView.DocumentPage.Size.Height;

            return point;
        }

        /// <summary>
        /// Divides by the scale, turning view pixels into page units; a scale of 0 gives
        /// infinities.
        /// </summary>
        public static Point Scale(this Point point, double scale)
        {
            point.X = point.X / scale;
            point.Y = point.Y / scale;

            return point;
        }
    }
}
