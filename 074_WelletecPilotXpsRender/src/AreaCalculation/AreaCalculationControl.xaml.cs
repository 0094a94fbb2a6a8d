/*
 * Lets the user outline a polygon on a document page view and shows the polygon's area. The
 * constructor places a fixed first vertex and a second drag vertex that follows the mouse. Each
 * left click commits the drag vertex and starts a new one at the same spot, and StopCreate drops
 * the trailing drag vertex and closes the outline back to the first vertex. Vertices are ThumbEx
 * centres stored in page units, edges are Lines bound to those centres, and the fill polygon and
 * area label are rebuilt from Points after every move. scaleTransform maps page units to the view,
 * while thumbs, the label and stroke widths are counter-scaled so they keep a fixed on-screen
 * size.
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
using Welletec.Pilot.XpsRender.AreaCalculation.Measure;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    public partial class AreaCalculationControl : UserControl, ICalculationControl, IDisposable
    {
        /// <summary>
        /// Thumb width and height in screen pixels; PointSize converts it to page units so a thumb
        /// can be centred on its vertex.
        /// </summary>
        private const int POINT_SIZE = 8;
        /// <summary>
        /// Ortho tolerance in screen pixels, divided by Scale before use, so at Scale 2 it becomes
        /// 5 page units.
        /// </summary>
        private const double SNAP_DISTANCE = 10;

        public event EventHandler SelectedEvent;
        public event EventHandler CreatedEvent;

        /// <summary>
        /// Reports the desired size of rootCanvas rather than the size measured for the control
        /// itself.
        /// </summary>
        public Size DesiredSize
        {
            get { return rootCanvas.DesiredSize; }
        }
        public event EventHandler DeleteEvent;

        /// <summary>
        /// False while vertices are being added; StopCreate sets it true once the outline is
        /// closed, and the click, selection and line-colour handlers branch on it.
        /// </summary>
        public bool IsCreated { get; private set; }
        public int PageNumber
        {
            get { return _pageView.PageNumber; }
        }

        /// <summary>
        /// Page size captured once in the constructor; OnSizeChanged pairs it with each new view
        /// size to rescale.
        /// </summary>
        public Size PageSize { get; private set; }

        Polygon _polygon;
        /// <summary>
        /// The most recently created vertex, which follows the mouse while the outline is being
        /// drawn.
        /// </summary>
        private ThumbEx _dragPoint;
        /// <summary>
        /// Vertices in outline order; during creation the last entry is the uncommitted drag
        /// vertex.
        /// </summary>
        internal List<ThumbEx> Points;
        /// <summary>
        /// Edge lines in creation order; a closing edge replaced by AddPoint is only removed from
        /// the canvas, so its entry stays in this list.
        /// </summary>
        private readonly List<Line> _lines;
        private readonly AreaCalculator _areaCalculator;
        private readonly IMeasureSettingsPanel _measureSettings;
        private readonly int _zIndex;

        DocumentPageView _pageView;
        readonly MeasureSnap _snap;
        readonly SnapMarker _snapMarker;
        /// <summary>
        /// Private copy of the area settings, so later changes on the shared panel reach this
        /// control only while it is subscribed to them.
        /// </summary>
        IMeasureSettings _localMeasureSettings;
        private MeasureType _measureType = MeasureType.Area;

        public System.Windows.Media.Visual Visual
        {
            get { return this; }
        }

        public AreaCalculationControl(DocumentPageView pageView, Point position, IMeasureSettingsPanel measureSettings, int zIndex, MeasureSnap snap)
        {
            InitializeComponent();
            _pageView = pageView;
            _snap = snap;
            _measureSettings = measureSettings;
            _localMeasureSettings = _measureSettings.GetMeasureSettings(_measureType).GetCopy();

            _areaCalculator = new AreaCalculator();
            _lines = new List<Line>();
            Points = new List<ThumbEx>();
            _pageView.SizeChanged += OnSizeChanged;
            _pageView.MouseMove += OnMouseMove;
            _pageView.MouseLeftButtonDown += PageViewOnLeftMouseDown;
            _zIndex = zIndex;
            Panel.SetZIndex(areaTextBlock, _zIndex + 1);
            _snapMarker = new SnapMarker(rootCanvas, _zIndex + 2, _snap);
            areaTextBlock.MouseMove += OnMouseMove;
            areaTextBlock.MouseDown += AreaOnMouseDown;
            PageSize = new Size(_pageView.DocumentPage.Size.Width, _pageView.DocumentPage.Size.Height);
            OnScaleChanged(_pageView.RenderSize, _pageView.DocumentPage.Size);
            AddPoint(position, true);
            AddPoint(position);
            IsSelected = true;
            Cursor = PageCursor.LoadCursor(@"Welletec.Pilot.XpsRender.Resources.calcArea.cur");
            ForceCursor = true;
        }

        /// <summary>
        /// Hooked to each thumb's right button during creation: clears IsCreated and raises
        /// CreatedEvent for the owner to react to.
        /// </summary>
        public void PageViewOnRightMouseDown(object sender, MouseEventArgs e)
        {
            IsCreated = false;
            OnCreated();
        }

        /// <summary>
        /// Moves the SizeChanged subscription from the old page view to the new one and routes left
        /// clicks on the new view to PageViewOnLeftMouseDown.
        /// </summary>
        public void SetPageView(DocumentPageView pageView)
        {
            _pageView.SizeChanged -= OnSizeChanged;
            _pageView = pageView;
            _pageView.SizeChanged += OnSizeChanged;
            _pageView.MouseLeftButtonDown += PageViewOnLeftMouseDown;
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises SelectedEvent before the state changes, then shows or hides the thumbs and
            // the settings panel. It also swaps line colour and fill opacity: 0.22 when selected,
            // 0.15 otherwise. _polygon must already exist, which the constructor ensures by
            // calling AddPoint before setting this.
            set
            {
                if (value)
                {
                    RaiseOnSelect();
                }

                SetVisibility(value);
                _isSelected = value;
                if (_isSelected)
                {
                    // Unsubscribing first keeps repeated selections from attaching the handler
                    // more than once.
                    _measureSettings.Changed -= ChangeMeasureSettings;
                    _measureSettings.Changed += ChangeMeasureSettings;
                    SetLineColor(AreaCalculationConstans.SelectBrush);

                    _polygon.Opacity = 0.22;
                }
                else
                {
                    _measureSettings.Changed -= ChangeMeasureSettings;

                    _polygon.Opacity = 0.15;

                    SetLineColor(AreaCalculationConstans.DefaultBrush);
                    Cursor = Cursors.Arrow;
                }
            }
        }

        private void SetLineColor(Brush brush)
        {
            // While the outline is still being drawn, the lines keep the red stroke that
            // CreateLine gives them.
            if (!IsCreated)
                return;

            foreach (var line in _lines)
            {
                line.Stroke = brush;
            }
        }

        private void RaiseOnSelect()
        {
            var handler = SelectedEvent;
            if (handler != null) handler(this, System.EventArgs.Empty);
        }

        void ChangeMeasureSettings(object sender, EventArgs e)
        {
            // Takes a fresh copy of the panel's area settings and recomputes the label with the
            // new units.
            _localMeasureSettings = _measureSettings.GetMeasureSettings(_measureType).GetCopy();
            CalculateArea();
        }

        private double PointSize
        {
            // Thumb size in page units, e.g. 8 / 2 = 4 at Scale 2, which becomes 8 pixels again
            // after scaling.
            get { return POINT_SIZE / scaleTransform.ScaleX; }
        }

        private double Scale
        {
            get { return scaleTransform.ScaleX; }
        }

        /// <summary>
        /// Устанавливает видимость точек и панели настроек измерения
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetVisibility(bool isVisible)
        {
            var visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            Points.ForEach(p => p.Visibility = visibility);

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
        /// Only the page view, the polygon, the label and the thumbs feed this handler, and
        /// StopCreate detaches all of them, so it runs only while drawing. It converts the cursor
        /// to page units and clamps it to the page, e.g. (300,100) at Scale 2 gives (150,50). Then
        /// it moves the drag vertex there and refreshes the area and the fill.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            var pagePos = mouseEventArgs.GetPosition(_pageView);
            pagePos = new Point(pagePos.X / Scale, pagePos.Y / Scale);
            pagePos = CorrectPoint(pagePos);

            if (_dragPoint != null)
            {
                // In ortho mode the drag vertex is aligned against the last committed vertex,
                // Points[Count-2], and checked against all earlier vertices. The result is clamped
                // again because the correction may leave the page.
                if (Points.Count > 1 && OrthoHelper.IsActive)
                {
                    _snapMarker.Hide();
                    var previous = Points[Points.Count - 2];
                    var others = Points.Take(Points.Count - 2).Select(p => new Point(p.CenterX, p.CenterY)).ToList();
                    pagePos = CorrectPoint(OrthoHelper.Correct(pagePos, new Point(previous.CenterX, previous.CenterY),
                                                               others, SNAP_DISTANCE / Scale));
                }
                else
                {
                    // Without ortho, snapping takes the last committed vertex as reference, or
                    // none while only the first vertex exists.
                    var prev = Points.Count > 1 ? Points[Points.Count - 2] : null;
                    pagePos = SnapPoint(pagePos, prev != null ? (Point?)new Point(prev.CenterX, prev.CenterY) : null);
                }
                Canvas.SetLeft(_dragPoint, pagePos.X - PointSize / 2);
                Canvas.SetTop(_dragPoint, pagePos.Y - PointSize / 2);
                _dragPoint.CenterX = pagePos.X;
                _dragPoint.CenterY = pagePos.Y;
            }

            CalculateArea();
            FillArea();
        }

        /// <summary>
        /// Also hooked to each thumb's preview left-button event, so clicking on the drag vertex
        /// under the cursor adds a point. Once the outline is created, a click on the bare page
        /// deselects it instead.
        /// </summary>
        private void PageViewOnLeftMouseDown(object sender, MouseEventArgs e)
        {
            if (IsCreated)
            {
                IsSelected = false;
                return;
            }
            var pagePos = e.GetPosition(_pageView);
            AddPoint(pagePos);
        }

        /// <summary>
        /// Moves a dragged vertex by the drag change converted to page units and clamped to the
        /// page. The result is snapped against the preceding vertex only when there was real
        /// movement, so StopCreate's zero-delta call just refreshes the area and fill without
        /// showing the snap marker.
        /// </summary>
        private void PointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as ThumbEx;
            if (thumb == null) return;
            double left = CorrectX(thumb.CenterX, e.HorizontalChange / Scale);
            double top = CorrectY(thumb.CenterY, e.VerticalChange / Scale);
            if (e.HorizontalChange != 0 || e.VerticalChange != 0)
            {
                var pt = SnapPoint(new Point(left, top), PreviousPoint(thumb));
                left = pt.X;
                top = pt.Y;
            }
            Canvas.SetLeft(thumb, left - PointSize / 2);
            Canvas.SetTop(thumb, top - PointSize / 2);
            thumb.CenterX = left;
            thumb.CenterY = top;
            CalculateArea();
            FillArea();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnScaleChanged(e.NewSize, PageSize);
        }

        private void OnScaleChanged(Size newSize, Size pageSize)
        {
            AdornerHelper.UpdateScaleTransform(newSize, pageSize, scaleTransform);
            UpdateRenderTransforms();
        }

        private void UpdateRenderTransforms()
        {
            // One shared 1/Scale transform keeps thumbs and the label at their layout size on
            // screen; at Scale 2 an 8-unit thumb draws as 4 page units.
            var transform = new ScaleTransform(1 / Scale, 1 / Scale);
            foreach (var thumb in Points)
            {
                // Positions are recomputed because PointSize changes with the scale.
                Canvas.SetLeft(thumb, thumb.CenterX - PointSize / 2);
                Canvas.SetTop(thumb, thumb.CenterY - PointSize / 2);
                thumb.RenderTransform = transform;
            }
            foreach (var line in _lines)
            {
                // Gives every edge a 2-pixel on-screen stroke whatever the zoom.
                line.StrokeThickness = 2 / Scale;
            }
            areaTextBlock.RenderTransform = transform;
        }

        /// <summary>
        /// Прилипание к объекту
        /// </summary>
        /// <param name="position">координата курсора</param>
        /// <param name="previous">координата предыдущей точки</param>
        /// <returns>новые кооординаты</returns>
        private Point SnapPoint(Point position, Point? previous = null)
        {
            // Position and result are in page units; the snap marker is shown at the returned
            // point with the kind of snap found.
            SnapKind snapKind;
            var snap = _snap.Snap(_pageView, position, Scale, previous, out snapKind);
            _snapMarker.Show(snap, snapKind, Scale);
            return snap;
        }


        /// <summary>
        /// Returns the neighbour before the vertex, wrapping around, so index 0 gets the last
        /// vertex; returns null if the thumb is not listed or fewer than two vertices exist.
        /// </summary>
        private Point? PreviousPoint(ThumbEx point)
        {
            var i = Points.IndexOf(point);
            if (i < 0 || Points.Count < 2)
                return null;
            var prev = Points[(i - 1 + Points.Count) % Points.Count];
            return new Point(prev.CenterX, prev.CenterY);
        }

        private void PointOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _snapMarker.Hide();
        }

        /// <summary>
        /// Expects the position in view units and divides by Scale, so callers multiply page
        /// coordinates by Scale first. Creation-time click handlers are attached here and later
        /// detached by StopCreate.
        /// </summary>
        private ThumbEx CreatePoint(Point position)
        {
            position = new Point(position.X / Scale, position.Y / Scale);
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
            thumb.PreviewMouseLeftButtonDown += PageViewOnLeftMouseDown;
            thumb.PreviewMouseRightButtonDown += PageViewOnRightMouseDown;
            Panel.SetZIndex(thumb, _zIndex + 1);

            if (rootCanvas == null)
                return null;
            rootCanvas.Children.Add(thumb);
            Points.Add(thumb);

            Canvas.SetLeft(thumb, position.X - PointSize / 2);
            Canvas.SetTop(thumb, position.Y - PointSize / 2);
            thumb.CenterX = position.X;
            thumb.CenterY = position.Y;
            return thumb;
        }

        /// <summary>
        /// Binds the line's endpoints to the two thumbs' centre properties, so edges follow vertex
        /// moves without further code.
        /// </summary>
        private void CreateLine(Thumb previewPoint, Thumb point)
        {
            var line = new Line()
            {
                StrokeThickness = POINT_SIZE / 4,
                Stroke = Brushes.Red,
            };
            var firstBinding = new Binding()
            {
                Source = previewPoint,
                Path = new PropertyPath(ThumbEx.CenterXProperty)
            };
            var secondBinding = new Binding()
            {
                Source = previewPoint,
                Path = new PropertyPath(ThumbEx.CenterYProperty)
            };
            var threeBinding = new Binding()
            {
                Source = point,
                Path = new PropertyPath(ThumbEx.CenterXProperty)
            };
            var fourBinding = new Binding()
            {
                Source = point,
                Path = new PropertyPath(ThumbEx.CenterYProperty)
            };
            line.SetBinding(Line.X1Property, firstBinding);
            line.SetBinding(Line.Y1Property, secondBinding);
            line.SetBinding(Line.X2Property, threeBinding);
            line.SetBinding(Line.Y2Property, fourBinding);

            if (rootCanvas == null)
                return;
            Panel.SetZIndex(line, _zIndex);
            line.MouseDown += AreaOnMouseDown;
            _lines.Add(line);
            rootCanvas.Children.Add(line);
        }

        /// <summary>
        /// Clicks on the polygon, an edge or the label select a finished outline; during drawing
        /// they add a vertex like a page click does.
        /// </summary>
        private void AreaOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsCreated)
            {
                IsSelected = true;
                return;
            }
            var pagePos = e.GetPosition(_pageView);
            AddPoint(pagePos);
        }

        private void AddPoint(Point position, bool isFirst = false)
        {
            // A committed vertex takes the drag vertex's snapped position rather than the raw
            // click, multiplied by Scale because CreatePoint divides it back: centre (150,50) at
            // Scale 2 becomes (300,100) and then (150,50).
            if (!isFirst && _dragPoint != null)
                position = new Point(_dragPoint.CenterX * Scale, _dragPoint.CenterY * Scale);

            if (isFirst)
            {
                // The first vertex is snapped in page units and converted back to view units for
                // CreatePoint.
                var snap = SnapPoint(new Point(position.X / Scale, position.Y / Scale));
                position = new Point(snap.X * Scale, snap.Y * Scale);
            }

            var thumb = CreatePoint(position);
            _dragPoint = thumb;

            if (!isFirst)
            {
                // From the fourth vertex on, the previous closing edge is taken off the canvas
                // before the new edge and new closing edge are added. With three vertices only two
                // edges exist, so there is no closing edge yet.
                if (_lines.Count > 2)
                {
                    var oldLine = _lines[_lines.Count - 1];
                    rootCanvas.Children.Remove(oldLine);
                }
                var previewPoint = Points[Points.Count - 2];
                CreateLine(previewPoint, thumb);
            }
            // With three or more vertices a closing edge joins the new drag vertex to the first
            // one, so the preview outline is always closed.
            if (Points.Count > 2)
            {
                var firstPoint = Points[0];

                if (rootCanvas == null)
                    return;
                CreateLine(thumb, firstPoint);
            }
            CalculateArea();
            FillArea();
            // Refreshes counter-scaling so the new thumb and line get the current zoom's size and
            // thickness.
            UpdateRenderTransforms();
        }

        private void FillArea()
        {
            if (rootCanvas == null)
                return;

            var measurePoints = Points.Select(p => new Point(p.CenterX, p.CenterY)).ToList();
            // The polygon is built lazily on first use with its context menu and hover feedback;
            // later calls only replace its point list.
            if (_polygon == null)
            {
                _polygon = new Polygon
                {
                    Points = new PointCollection(measurePoints),
                    Fill = Brushes.Red,
                    Opacity = 0.15,
                    ContextMenu = Resources["ContextMenu"] as ContextMenu
                };
                _polygon.MouseMove += OnMouseMove;
                _polygon.MouseDown += AreaOnMouseDown;
                _polygon.MouseEnter += (sender, args) =>
                {
                    // Hover feedback (opacity 0.18 and hover line colour) applies only to
                    // unselected outlines and reverts to the 0.15 default on leave.
                    if (!IsSelected)
                    {
                        _polygon.Opacity = 0.18;
                        SetLineColor(AreaCalculationConstans.HoverBrush);
                    }
                };
                _polygon.MouseLeave += (sender, args) =>
                {
                    if (!IsSelected)
                    {
                        _polygon.Opacity = 0.15;
                        SetLineColor(AreaCalculationConstans.DefaultBrush);
                    }
                };
                Panel.SetZIndex(_polygon, _zIndex);

                rootCanvas.Children.Add(_polygon);
            }
            else
            {
                _polygon.Points = new PointCollection(measurePoints);
            }
        }

        private void CalculateArea()
        {
            // Fewer than three vertices enclose no area, so the label is hidden. During drawing
            // the drag vertex counts, so the label previews the area including the cursor.
            if (Points.Count < 3)
            {
                areaTextBlock.Visibility = Visibility.Collapsed;
                return;
            }
            areaTextBlock.Visibility = Visibility.Visible;
            var area = _areaCalculator.CalculateArea(Points, _localMeasureSettings);
            areaTextBlock.Text = string.Format("{0} {1}", area, _localMeasureSettings.SelectedMeasure.ShortName);
            // MassCenter is read after CalculateArea because the calculator sets it during that
            // call.
            Canvas.SetLeft(areaTextBlock, _areaCalculator.MassCenter.X);
            Canvas.SetTop(areaTextBlock, _areaCalculator.MassCenter.Y);
        }

        private void OnMenuItemDeleteClick(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        /// <summary>
        /// Only raises DeleteEvent; nothing is removed from the canvas here.
        /// </summary>
        public void Delete()
        {
            var handler = DeleteEvent;
            if (handler != null) handler(this, System.EventArgs.Empty);
        }

        private void OnCreated()
        {
            var handler = CreatedEvent;
            if (handler != null) handler(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Applies to every element of the outline, including replaced closing edges still held in
        /// _lines; _polygon must already exist.
        /// </summary>
        public void SetHitTestVisible(bool isHitTestVisible)
        {
            foreach (var line in _lines)
            {
                line.IsHitTestVisible = isHitTestVisible;
            }
            foreach (var thumb in Points)
            {
                thumb.IsHitTestVisible = isHitTestVisible;
            }
            _polygon.IsHitTestVisible = isHitTestVisible;
            areaTextBlock.IsHitTestVisible = isHitTestVisible;
        }

        /// <summary>
        /// Finishes drawing: hides the snap marker, deselects, and detaches the creation-time mouse
        /// handlers. The outline is deleted when there are fewer than four Points, because the last
        /// one is the uncommitted drag vertex, leaving under three real vertices.
        /// </summary>
        public void StopCreate()
        {
            _snapMarker.Hide();
            IsSelected = false;
            _pageView.MouseLeftButtonDown -= PageViewOnLeftMouseDown;
            _pageView.MouseMove -= OnMouseMove;
            _polygon.MouseMove -= OnMouseMove;
            areaTextBlock.MouseMove -= OnMouseMove;
            foreach (var thumb in Points)
            {
                thumb.MouseMove -= OnMouseMove;
                thumb.PreviewMouseLeftButtonDown -= PageViewOnLeftMouseDown;
                thumb.PreviewMouseRightButtonDown -= PageViewOnRightMouseDown;
            }
            if (Points.Count < 4)
            {
                OnMenuItemDeleteClick(this, null);
                return;
            }
            // Drops the drag vertex and its closing edge. The edge that ended at the drag vertex
            // is then rebound to end at the first vertex, so the outline closes on the last
            // committed vertex.
            var lastThumb = Points[Points.Count - 1];
            Points.Remove(lastThumb);
            rootCanvas.Children.Remove(lastThumb);
            var line = _lines[_lines.Count - 1];
            _lines.Remove(line);
            rootCanvas.Children.Remove(line);
            var oldLine = (FrameworkElement)_lines[_lines.Count - 1];

            var fisrtBinding = new Binding()
            {
                Source = Points[0],
                Path = new PropertyPath(ThumbEx.CenterXProperty)
            };
            var secondBinding = new Binding()
            {
                Source = Points[0],
                Path = new PropertyPath(ThumbEx.CenterYProperty)
            };
            oldLine.SetBinding(Line.X2Property, fisrtBinding);
            oldLine.SetBinding(Line.Y2Property, secondBinding);

            // A zero drag on the first vertex recomputes the area and refills the polygon without
            // the removed drag vertex.
            PointOnDragDelta(Points[0], new DragDeltaEventArgs(0, 0));
            IsCreated = true;
        }

        /// <summary>
        /// Clamps value plus change to the page width, e.g. 590 + 20 on a 600-wide page gives 600,
        /// and -3 gives 0.
        /// </summary>
        private double CorrectX(double value, double horizontalChange)
        {
            var pageWidth = _pageView.DocumentPage.Size.Width;

            var newValue = value + horizontalChange;
            if (newValue > pageWidth)
                return pageWidth;

            if (newValue < 0)
                return 0;

            return newValue;
        }

        /// <summary>
        /// Same clamping as CorrectX against the page height.
        /// </summary>
        private double CorrectY(double value, double verticalChange)
        {
            var lastPageHeight = _pageView.DocumentPage.Size.Height;

            var newValue = value + verticalChange;
            if (newValue > lastPageHeight)
                return lastPageHeight;

            if (newValue < 0)
                return 0;

            return newValue;
        }

        /// <summary>
        /// Clamps each coordinate separately into the page rectangle, e.g. (-5, 700) on an 800-high
        /// page becomes (0, 700).
        /// </summary>
        private Point CorrectPoint(Point point)
        {
            var correctedPoint = new Point { X = point.X, Y = point.Y };

            if (point.X < 0)
                correctedPoint.X = 0;

            if (point.X > _pageView.DocumentPage.Size.Width)
                correctedPoint.X = _pageView.DocumentPage.Size.Width;

            if (point.Y < 0)
                correctedPoint.Y = 0;

            if (point.Y > _pageView.DocumentPage.Size.Height)
                correctedPoint.Y = _pageView.DocumentPage.Size.Height;

            return correctedPoint;
        }

        /// <summary>
        /// Detaches only the handlers attached to the page view; handlers on child elements go with
        /// those elements.
        /// </summary>
        public void Dispose()
        {
            if (_pageView != null)
            {
                _pageView.SizeChanged -= OnSizeChanged;
                _pageView.MouseMove -= OnMouseMove;
                _pageView.MouseLeftButtonDown -= PageViewOnLeftMouseDown;
            }
        }

        /// <summary>
        /// Forwards the interface call to the control's own layout Arrange.
        /// </summary>
        void ICalculationControl.Arrange(Rect rect)
        {
            this.Arrange(rect);
        }
    }
}
