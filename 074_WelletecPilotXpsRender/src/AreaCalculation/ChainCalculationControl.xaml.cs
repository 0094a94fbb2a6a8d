/*
 * Lets the user draw a measured polyline on a document page and shows each segment's length plus a
 * running total. The constructor places two thumbs at the click: a fixed start point and a drag
 * point that follows the mouse. Each left click pins the drag point and adds a new one on top of
 * it. Right-clicking, or clicking near an earlier point, raises CreatedEvent, and StopCreate then
 * finalizes the chain. Points are stored in page units (mouse positions divided by Scale), while
 * inverse render transforms keep thumbs, labels and strokes at a constant on-screen size. Points,
 * _lines, _clickableAreas and _labels stay parallel: segment i joins Points[i] and Points[i + 1].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.AreaCalculation.Measure;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// Логика взаимодействия для ChainCalculationControl.xaml
    /// </summary>
    public partial class ChainCalculationControl : ICalculationControl
    {
        private const int POINT_SIZE = 8;
        /// <summary>
        /// Chain vertices in drawing order; always holds one more entry than _lines while segments
        /// exist.
        /// </summary>
        internal List<ThumbEx> Points;

        /// <summary>
        /// Visible strokes, one per segment; their endpoints are bound to the thumbs'
        /// CenterX/CenterY.
        /// </summary>
        private readonly List<Line> _lines;
        /// <summary>
        /// Wide transparent strokes over each segment that give it a larger hit target; their
        /// geometry is rebuilt in Recalculate.
        /// </summary>
        private readonly List<Path> _clickableAreas;
        /// <summary>
        /// Per-segment length labels, placed at segment midpoints.
        /// </summary>
        private readonly List<TextBlock> _labels;
        /// <summary>
        /// Thumb that follows the mouse during creation; null once StopCreate has finished it.
        /// </summary>
        private ThumbEx _dragPoint;
        /// <summary>
        /// Set when a creation click lands on an earlier point, so StopCreate keeps the last thumb
        /// instead of discarding it.
        /// </summary>
        private bool _isDragPointFixed;
        private readonly IMeasureSettingsPanel _measureSettings;
        private readonly MeasureType _measureType;
        /// <summary>
        /// Private copy of the panel's settings, so lengths use the units captured at the last
        /// copy.
        /// </summary>
        private IMeasureSettings _localMeasureSettings;
        /// <summary>
        /// Base z-order. Clickable areas sit at -1, lines at 0, thumbs and labels at +1, the total
        /// at +2 and the snap marker at +3.
        /// </summary>
        private readonly int _zIndex;
        private DocumentPageView _pageView;
        private readonly MeasureSnap _snap;
        private readonly SnapMarker _snapMarker;
        private const double TOTAL_LABEL_OFFSET = 12;
        private const double SNAP_DISTANCE = 10; // pixels on screen

        public bool IsCreated { get; private set; }
        public event EventHandler SelectedEvent;
        public event EventHandler CreatedEvent;
        public event EventHandler DeleteEvent;
        public Size DesiredSize => rootCanvas.DesiredSize;
        /// <summary>
        /// Thumb size in page units that renders as POINT_SIZE screen pixels; at Scale 2 it is 4.
        /// </summary>
        private double PointSize => POINT_SIZE / scaleTransform.ScaleX;
        private double Scale => scaleTransform.ScaleX;
        private bool _isSelected;
        public int PageNumber => _pageView.PageNumber;
        public Size PageSize { get; private set; }
        public Visual Visual => this;

        public ChainCalculationControl(DocumentPageView pageView, Point position, IMeasureSettingsPanel measureSettings, int zIndex, MeasureSnap snap)
        {
            InitializeComponent();
            _pageView = pageView;
            _snap = snap;
            _measureSettings = measureSettings;
            // Takes a copy so that later edits in the shared panel do not change this measurement
            // until ChangeMeasureSettings runs.
            _localMeasureSettings = _measureSettings.GetMeasureSettings(_measureType).GetCopy();
            _lines = new List<Line>();
            _clickableAreas = new List<Path>();
            _labels = new List<TextBlock>();
            Points = new List<ThumbEx>();

            _pageView.MouseMove += OnMouseMove;
            _pageView.MouseRightButtonDown += PageViewOnRightMouseDown;
            _zIndex = zIndex;
            Canvas.SetZIndex(totalTextBlock, zIndex + 2);
            _snapMarker = new SnapMarker(rootCanvas, zIndex + 3, _snap);
            totalTextBlock.MouseMove += OnMouseMove;
            totalTextBlock.MouseDown += ElementOnMouseDown;
            PageSize = new Size(_pageView.DocumentPage.Size.Width, _pageView.DocumentPage.Size.Height);
            // The scale must be known before AddPoint, because AddPoint divides the click position
            // by Scale.
            OnScaleChanged(_pageView.RenderSize, _pageView.DocumentPage.Size);
            // The first point is snapped. The second one starts at the first point's center and
            // becomes the drag point.
            AddPoint(position, true);
            AddPoint(position);

            IsSelected = true;
            Cursor = PageCursor.LoadCursor("Welletec.Pilot.XpsRender.Resources.calcLength.cur");
            ForceCursor = true;
        }

        public void SetPageView(DocumentPageView pageView)
        {
            // Moves the size subscription to the new page view so rescaling follows the view that
            // actually hosts the control.
            _pageView.SizeChanged -= OnSizeChanged;
            _pageView = pageView;
            _pageView.SizeChanged += OnSizeChanged;
            _pageView.MouseLeftButtonDown += PageViewOnLeftMouseDown;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value)
                {
                    // SelectedEvent is raised before the new state is stored, so listeners still
                    // see the previous IsSelected value.
                    RaiseOnSelect();
                }
                SetVisibility(value);
                _isSelected = value;

                if (_isSelected)
                {
                    SetLineColorAndThickness(AreaCalculationConstans.SelectBrush, 3);
                    // Unsubscribing first prevents a double subscription when the control is
                    // selected twice in a row.
                    _measureSettings.Changed -= ChangeMeasureSettings;
                    _measureSettings.Changed += ChangeMeasureSettings;
                }
                else
                {
                    SetLineColorAndThickness(AreaCalculationConstans.DefaultBrush, 2);
                    _measureSettings.Changed -= ChangeMeasureSettings;
                    // Resets the creation cursor that the constructor forced.
                    Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Rebuilds each segment's hit geometry, length text and label position, then refreshes the
        /// total. Labels are counter-scaled, so their size in canvas units is ActualWidth / Scale.
        /// For example, at Scale 2 a 40-pixel label at midpoint X 100 gets Left = 100 - 10 = 90.
        /// </summary>
        private void Recalculate()
        {
            for (var i = 0; i < _lines.Count; i++)
            {
                var p1 = new Point(Points[i].CenterX, Points[i].CenterY);
                var p2 = new Point(Points[i + 1].CenterX, Points[i + 1].CenterY);
                _clickableAreas[i].Data = new LineGeometry(p1, p2);
                _clickableAreas[i].StrokeThickness = 20 / Scale;
                var textBlock = _labels[i];
                var length = LengthCalculator.CalculateLength(p1, p2, _localMeasureSettings);
                textBlock.Text = $"{length} {_localMeasureSettings.SelectedMeasure.ShortName}";
                Canvas.SetLeft(textBlock, (p1.X + p2.X) / 2 - textBlock.ActualWidth / Scale / 2);
                Canvas.SetTop(textBlock, (p1.Y + p2.Y) / 2 - textBlock.ActualHeight / Scale / 2);
            }

            UpdateTotalLabel();
        }

        /// <summary>
        /// The total appears only with two or more segments; a single segment's label already shows
        /// the whole length.
        /// </summary>
        private void UpdateTotalLabel()
        {
            if (_lines.Count < 2)
            {
                totalTextBlock.Visibility = Visibility.Collapsed;
                return;
            }

            totalTextBlock.Visibility = Visibility.Visible;
            var total = LengthCalculator.CalculateTotalLength(
                Points.Select(p => new Point(p.CenterX, p.CenterY)).ToList(),
                _localMeasureSettings);
            totalTextBlock.Text = $"Σ {total} {_localMeasureSettings.SelectedMeasure.ShortName}";

            var last = Points[Points.Count - 1];
            // Places the total 12 screen pixels right of and below the last point, which during
            // creation is the drag point.
            Canvas.SetLeft(totalTextBlock, last.CenterX + TOTAL_LABEL_OFFSET / Scale);
            Canvas.SetTop(totalTextBlock, last.CenterY + TOTAL_LABEL_OFFSET / Scale);
        }

        /// <summary>
        /// Clamps a moved coordinate to [0, page width]. For example, 590 + 20 on a 595-wide page
        /// gives 595, and 5 - 10 gives 0.
        /// </summary>
        private double CorrectX(double value, double horizontalChange)
        {
            var x = value + horizontalChange;
            if (x > _pageView.DocumentPage.Size.Width)
            {
                return _pageView.DocumentPage.Size.Width;
            }
            return x < 0 ? 0 : x;
        }

        private double CorrectY(double value, double verticalChange)
        {
            var y = value + verticalChange;
            if (y > _pageView.DocumentPage.Size.Height)
            {
                return _pageView.DocumentPage.Size.Height;
            }
            return y < 0 ? 0 : y;
        }

        /// <summary>
        /// Clamps a page-unit point into the page rectangle on both axes.
        /// </summary>
        private Point CorrectPoint(Point point)
        {
            if (point.X < 0)
            {
                point.X = 0;
            }

            if (point.X > _pageView.DocumentPage.Size.Width)
            {
                point.X = _pageView.DocumentPage.Size.Width;
            }

            if (point.Y < 0)
            {
                point.Y = 0;
            }

            if (point.Y > _pageView.DocumentPage.Size.Height)
            {
                point.Y = _pageView.DocumentPage.Size.Height;
            }

            return point;
        }

        private void OnMenuItemDeleteClick(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        public void Delete()
        {
            DeleteEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only acts while a drag point exists, which means during creation before StopCreate.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            if (_dragPoint == null)
            {
                return;
            }

            var position = mouseEventArgs.GetPosition(_pageView);
            // Converts screen pixels in the page view to page units.
            position = new Point(position.X / Scale, position.Y / Scale);
            position = CorrectPoint(position);
            position = AdjustCreationPoint(position);
            // Clamped again because a snapped or ortho-corrected point may fall outside the page.
            position = CorrectPoint(position);
            SetThumbPosition(_dragPoint, position);
            Recalculate();
        }

        /// <summary>
        /// Chooses the drag point's position by priority. Closeness to an earlier vertex wins
        /// first; then, if ortho mode is active, the point is aligned relative to the last fixed
        /// point; otherwise general snapping is used, with the last fixed point as reference.
        /// </summary>
        private Point AdjustCreationPoint(Point position)
        {
            var snapPoint = FindSnapPoint(position);
            if (snapPoint.HasValue)
            {
                _snapMarker.Show(snapPoint.Value, SnapKind.Endpoint, Scale);
                return snapPoint.Value;
            }

            if (Points.Count > 1 && OrthoHelper.IsActive)
            {
                _snapMarker.Hide();
                // Points[Count - 1] is the drag point itself, so Count - 2 is the last fixed
                // vertex.
                var previous = Points[Points.Count - 2];
                return OrthoHelper.Correct(position,
                    new Point(previous.CenterX, previous.CenterY),
                    GetOrthoSnapCandidates(), SNAP_DISTANCE / Scale);
            }
            var lastFixed = Points.Count > 1 ? Points[Points.Count - 2] : null;
            return SnapPoint(position, lastFixed == null ? (Point?)null : new Point(lastFixed.CenterX, lastFixed.CenterY));
        }

        /// <summary>
        /// Delegates to the shared snap service and shows a marker of whatever snap kind it
        /// reports.
        /// </summary>
        private Point SnapPoint(Point position, Point? previous = null)
        {
            var snapped = _snap.Snap(_pageView, position, Scale, previous, out var kind);
            _snapMarker.Show(snapped, kind, Scale);
            return snapped;
        }

        /// <summary>
        /// Returns the reference point used when dragging a vertex: its predecessor, or the second
        /// point for the first vertex. Returns null if the thumb is not in the chain or the chain
        /// has fewer than two points.
        /// </summary>
        private Point? NeighbourPoint(ThumbEx point)
        {
            var index = Points.IndexOf(point);
            if (index < 0 || Points.Count < 2) return null;
            var neighbour = Points[index > 0 ? index - 1 : 1];
            return new Point(neighbour.CenterX, neighbour.CenterY);
        }

        private void PointOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _snapMarker.Hide();
        }

        /// <summary>
        /// Excludes the last fixed point and the drag point, which ortho correction already uses as
        /// its reference.
        /// </summary>
        private List<Point> GetOrthoSnapCandidates()
        {
            return Points.Take(Points.Count - 2).Select(p => new Point(p.CenterX, p.CenterY)).ToList();
        }

        /// <summary>
        /// Returns the first earlier vertex within SNAP_DISTANCE screen pixels. The page-unit
        /// distance is multiplied by Scale; for example, at Scale 2 offsets of 3 and 4 give 5 × 2 =
        /// 10, which still snaps. The last two points are skipped so the chain cannot snap to
        /// itself.
        /// </summary>
        private Point? FindSnapPoint(Point position)
        {
            for (int i = 0; i < Points.Count - 2; i++)
            {
                var p = Points[i];
                var distance = Math.Sqrt(Math.Pow(position.X - p.CenterX, 2) + Math.Pow(position.Y - p.CenterY, 2)) * Scale;
                if (distance <= SNAP_DISTANCE)
                {
                    return new Point(p.CenterX, p.CenterY);
                }
            }
            return null;
        }

        private void PageViewOnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsCreated)
            {
                // Once created, a click elsewhere on the page deselects. Thumbs also route their
                // preview clicks here until StopCreate removes that.
                IsSelected = false;
            }
            else
            {
                HandleCreationClick(e);
            }
        }

        /// <summary>
        /// A click near an earlier vertex pins the drag point onto it and ends creation. Any other
        /// click fixes the current drag point and starts a new one.
        /// </summary>
        private void HandleCreationClick(MouseButtonEventArgs e)
        {
            var position = e.GetPosition(_pageView);
            var logical = CorrectPoint(new Point(position.X / Scale, position.Y / Scale));
            var snap = FindSnapPoint(logical);
            if (snap.HasValue)
            {
                SetThumbPosition(_dragPoint, snap.Value);
                Recalculate();
                _isDragPointFixed = true;
                OnCreated();
            }
            else
            {
                // Passes the raw screen position; AddPoint replaces it with the drag point's
                // current center.
                AddPoint(position);
            }
        }

        /// <summary>
        /// Right-click only signals the end of creation; the unpinned drag point is dropped later
        /// by StopCreate.
        /// </summary>
        private void PageViewOnRightMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsCreated)
            {
                return;
            }
            OnCreated();
        }

        private void ElementOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsCreated)
            {
                IsSelected = true;
            }
            else
            {
                HandleCreationClick(e);
            }
        }

        /// <summary>
        /// Drag deltas arrive in screen pixels and are divided by Scale. The result is clamped,
        /// then snapped relative to NeighbourPoint. The bound line follows automatically, and
        /// Recalculate refreshes labels and hit areas.
        /// </summary>
        private void PointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as ThumbEx;
            if (thumb == null) return;

            var left = CorrectX(thumb.CenterX, e.HorizontalChange / Scale);
            var top = CorrectY(thumb.CenterY, e.VerticalChange / Scale);
            SetThumbPosition(thumb, SnapPoint(new Point(left, top), NeighbourPoint(thumb)));
            Recalculate();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the stored PageSize instead of the new view's page, so the scale is always
            // relative to the page size captured at construction.
            OnScaleChanged(e.NewSize, PageSize);
            Recalculate();
        }

        private void OnScaleChanged(Size newSize, Size pageSize)
        {
            AdornerHelper.UpdateScaleTransform(newSize, pageSize,scaleTransform);
            UpdateRenderTransforms();
        }

        /// <summary>
        /// Re-centers thumbs because PointSize depends on Scale. Thumbs and labels are
        /// counter-scaled to keep their screen size, and line and hit-area thickness are kept at 2
        /// and 20 screen pixels.
        /// </summary>
        private void UpdateRenderTransforms()
        {
            var scaleTransformInvert = new ScaleTransform(1 / Scale, 1 / Scale);
            foreach (var point in Points)
            {
                Canvas.SetLeft(point, point.CenterX - PointSize / 2);
                Canvas.SetTop(point, point.CenterY - PointSize / 2);
                point.RenderTransform = scaleTransformInvert;
            }

            foreach (var line in _lines)
            {
                line.StrokeThickness = 2 / Scale;
            }

            foreach (var line in _clickableAreas)
            {
                line.StrokeThickness = 20 / Scale;
            }

            foreach (var label in _labels)
            {
                label.RenderTransform = scaleTransformInvert;
            }

            totalTextBlock.RenderTransform = scaleTransformInvert;
        }

        /// <summary>
        /// Hover highlight applies only to an unselected chain; the selected brush takes
        /// precedence.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsSelected)
            {
                SetLineColorAndThickness(AreaCalculationConstans.HoverBrush, 2);
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsSelected)
            {
                SetLineColorAndThickness(AreaCalculationConstans.DefaultBrush, 2);
            }
        }

        private void OnCreated()
        {
            CreatedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseOnSelect()
        {
            SelectedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribed only while selected, so only the selected chain takes up panel edits.
        /// </summary>
        private void ChangeMeasureSettings(object sender, EventArgs e)
        {
            _localMeasureSettings = _measureSettings.GetMeasureSettings(_measureType).GetCopy();
            Recalculate();
        }

        /// <summary>
        /// For the first point, the click is converted to page units, clamped and snapped. For
        /// every later point, the new thumb is stacked on the current drag point, which then stays
        /// as a fixed vertex, and the new thumb becomes the drag point. The segment joins the two.
        /// </summary>
        private void AddPoint(Point position, bool isFirst = false)
        {
            var corrected = CorrectPoint(new Point(position.X / Scale, position.Y / Scale));
            if (isFirst)
            {
                corrected = SnapPoint(corrected);
            }
            if (!isFirst && _dragPoint != null)
            {
                corrected = new Point(_dragPoint.CenterX, _dragPoint.CenterY);
            }
            var thumb = CreatePoint(corrected);
            _dragPoint = thumb;
            if (!isFirst)
            {
                var previous = Points[Points.Count - 2];
                CreateSegment(previous, thumb);
            }

            Recalculate();
            // Runs after Recalculate so the new thumb gets the current inverse transform and a
            // centered position.
            UpdateRenderTransforms();
        }

        private ThumbEx CreatePoint(Point position)
        {
            // Width and Height are in screen pixels; the inverse render transform keeps them at
            // that size on screen.
            var thumb = new ThumbEx
            {
                Name = "thumb",
                Width = POINT_SIZE,
                Height = POINT_SIZE,
                Style = Resources["ThumbExStyle"] as Style
            };
            thumb.DragDelta += PointOnDragDelta;
            thumb.DragCompleted += PointOnDragCompleted;
            thumb.MouseMove += OnMouseMove;
            // During creation, clicks on a thumb act like page clicks; otherwise the thumb would
            // swallow them before they reach the page view.
            thumb.PreviewMouseLeftButtonDown += PageViewOnLeftMouseDown;
            thumb.PreviewMouseRightButtonDown += PageViewOnRightMouseDown;
            Panel.SetZIndex(thumb, _zIndex + 1);

            if (rootCanvas == null)
            {
                return null;
            }

            Points.Add(thumb);
            rootCanvas.Children.Add(thumb);
            SetThumbPosition(thumb, position);
            return thumb;
        }

        private void CreateSegment(ThumbEx startPoint, ThumbEx endPoint)
        {
            if (rootCanvas == null)
            {
                return;
            }

            var line = new Line
            {
                StrokeThickness = 2 / Scale,
                Stroke = AreaCalculationConstans.DefaultBrush
            };
            // Binding to the thumbs' centers lets SetThumbPosition move the line without
            // rebuilding it.
            line.SetBinding(Line.X1Property, new Binding { Source = startPoint, Path = new PropertyPath(ThumbEx.CenterXProperty) });
            line.SetBinding(Line.Y1Property, new Binding { Source = startPoint, Path = new PropertyPath(ThumbEx.CenterYProperty) });
            line.SetBinding(Line.X2Property, new Binding { Source = endPoint, Path = new PropertyPath(ThumbEx.CenterXProperty) });
            line.SetBinding(Line.Y2Property, new Binding { Source = endPoint, Path = new PropertyPath(ThumbEx.CenterYProperty) });
            line.MouseDown += ElementOnMouseDown;
            line.MouseEnter += OnMouseEnter;
            line.MouseLeave += OnMouseLeave;
            Panel.SetZIndex(line, _zIndex);

            // A transparent stroke is still hit-testable, so this 20-pixel band makes the thin
            // line easy to click.
            var clickableArea = new Path
            {
                Stroke = Brushes.Transparent,
                StrokeThickness = 20 / Scale
            };
            clickableArea.MouseDown += ElementOnMouseDown;
            clickableArea.MouseMove += OnMouseMove;
            clickableArea.MouseEnter += OnMouseEnter;
            clickableArea.MouseLeave += OnMouseLeave;
            Panel.SetZIndex(clickableArea, _zIndex - 1);

            var textBlock = new TextBlock
            {
                Background = Brushes.White,
                Foreground = Brushes.Red,
                ContextMenu = Resources["ContextMenu"] as ContextMenu
            };
            textBlock.MouseDown += ElementOnMouseDown;
            textBlock.MouseMove += OnMouseMove;
            Panel.SetZIndex(textBlock, _zIndex + 1);

            _lines.Add(line);
            _clickableAreas.Add(clickableArea);
            _labels.Add(textBlock);
            // Adding the hit area first places it below the line when z-indices tie.
            rootCanvas.Children.Add(clickableArea);
            rootCanvas.Children.Add(line);
            rootCanvas.Children.Add(textBlock);
        }

        /// <summary>
        /// Removes the last thumb and the last entry of each segment list, keeping the lists
        /// parallel. It assumes at least one segment exists.
        /// </summary>
        private void RemoveLastSegment()
        {
            var thumb = Points[Points.Count - 1];
            Points.Remove(thumb);
            rootCanvas.Children.Remove(thumb);
            var line = _lines[_lines.Count - 1];
            _lines.Remove(line);
            rootCanvas.Children.Remove(line);
            var clickableArea = _clickableAreas[_clickableAreas.Count - 1];
            _clickableAreas.Remove(clickableArea);
            rootCanvas.Children.Remove(clickableArea);
            var label = _labels[_labels.Count - 1];
            _labels.Remove(label);
            rootCanvas.Children.Remove(label);
        }

        /// <summary>
        /// Offsets Left/Top by half the thumb size so that CenterX/CenterY mark the visual center;
        /// the bound lines follow the center properties.
        /// </summary>
        private void SetThumbPosition(ThumbEx point, Point position)
        {
            Canvas.SetLeft(point, position.X - PointSize / 2);
            Canvas.SetTop(point, position.Y - PointSize / 2);
            point.CenterX = position.X;
            point.CenterY = position.Y;
        }

        /// <summary>
        /// Has no effect before creation completes, so lines keep the default look while drawing.
        /// Thickness is in screen pixels.
        /// </summary>
        private void SetLineColorAndThickness(Brush brush, int thickness)
        {
            if (!IsCreated)
            {
                return;
            }
            foreach (var line in _lines)
            {
                line.Stroke = brush;
                line.StrokeThickness = thickness / Scale;
            }
        }

        /// <summary>
        /// Thumbs are shown only while selected. The settings panel is hidden only if it currently
        /// shows this measure type, so a panel opened by another tool stays open.
        /// </summary>
        private void SetVisibility(bool isVisible)
        {
            var pointVisibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            Points.ForEach(p => p.Visibility = pointVisibility);

            if (isVisible)
            {
                _measureSettings.Show(_measureType, _localMeasureSettings);
            }
            else if (_measureSettings.MeasureType == _measureType)
            {
                _measureSettings.Hide();
            }
        }

        /// <summary>
        /// Covers every interactive part, including the total label, so the whole chain can be made
        /// click-through.
        /// </summary>
        public void SetHitTestVisible(bool isHitTestVisible)
        {
            foreach (var line in _lines)
            {
                line.IsHitTestVisible = isHitTestVisible;
            }

            foreach (var clickableArea in _clickableAreas)
            {
                clickableArea.IsHitTestVisible = isHitTestVisible;
            }

            foreach (var point in Points)
            {
                point.IsHitTestVisible = isHitTestVisible;
            }

            foreach (var label in _labels)
            {
                label.IsHitTestVisible = isHitTestVisible;
            }

            totalTextBlock.IsHitTestVisible = isHitTestVisible;
        }

        /// <summary>
        /// Detaches creation-time handlers, then finalizes the chain. An unpinned drag point is
        /// discarded, and if that would leave no segment (fewer than three points), the control
        /// asks to be deleted.
        /// </summary>
        public void StopCreate()
        {
            _snapMarker.Hide();
            // Runs while IsCreated is still false, so no line styling happens here; styling is
            // applied at the end.
            IsSelected = false;
            _pageView.MouseMove -= OnMouseMove;
            _pageView.MouseRightButtonDown -= PageViewOnRightMouseDown;
            totalTextBlock.MouseMove -= OnMouseMove;
            foreach (var point in Points)
            {
                point.MouseMove -= OnMouseMove;
                point.PreviewMouseLeftButtonDown -= PageViewOnLeftMouseDown;
                point.PreviewMouseRightButtonDown -= PageViewOnRightMouseDown;
            }
            foreach (var clickableArea in _clickableAreas)
            {
                clickableArea.MouseMove -= OnMouseMove;
            }
            foreach (var label in _labels)
            {
                label.MouseMove -= OnMouseMove;
            }

            // A second call only repeats the unsubscribing and deselection.
            if (IsCreated)
            {
                return;
            }

            if (!_isDragPointFixed)
            {
                // Two points means the start point plus the floating drag point, so nothing was
                // measured.
                if (Points.Count < 3)
                {
                    OnMenuItemDeleteClick(this, null);
                    return;
                }
                RemoveLastSegment();
            }
            _dragPoint = null;
            IsCreated = true;
            Recalculate();
            // Needed because the earlier deselection skipped styling while IsCreated was false.
            SetLineColorAndThickness(AreaCalculationConstans.DefaultBrush, 2);
        }

        /// <summary>
        /// Detaches from the settings panel and the current page view.
        /// </summary>
        public void Dispose()
        {
            _measureSettings.Changed -= ChangeMeasureSettings;
            if (_pageView != null)
            {
                _pageView.SizeChanged -= OnSizeChanged;
                _pageView.MouseMove -= OnMouseMove;
                _pageView.MouseRightButtonDown -= PageViewOnRightMouseDown;
                _pageView.MouseLeftButtonDown -= PageViewOnLeftMouseDown;
            }
        }

        /// <summary>
        /// Explicit implementation that forwards to UIElement.Arrange for callers holding the
        /// interface.
        /// </summary>
        void ICalculationControl.Arrange(Rect rect)
        {
            base.Arrange(rect);
        }
    }
}
