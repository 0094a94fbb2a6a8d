/*
 * Draws one red-pencil figure inside pathThumb, whose template shows whatever Path sits in the
 * thumb's Tag. UpdatePath shifts a copy of the geometry so its top left is at 0,0, and the X and Y
 * dependency properties place the thumb through OnPositionChanged and UpdatePathPresenter.
 * Dragging pathThumb or the middle hot point calls Move, which clamps X and Y, then raises
 * DragDelta so the caller can pass the drag to other figures through Drag. On a selected, editable
 * line, the start and end hot points rebuild the line from _start and _end and place the thumb at
 * its new top left.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.XpsRender.Adorners
{
    /// <summary>
    /// The drawn figure of a red-pencil markup over a page: the figure sits in a thumb at (X, Y)
    /// page units and moves with it; a selected line shows hot points at its start, middle and end.
    /// Dragging reports DragDelta, releasing reports PositioningComplete; a read-only figure does
    /// not move.
    /// </summary>
    public class RedPencilObjectControl : Canvas
    {
        /// <summary>
        /// Side of each square hot point; PlaceHotPoint subtracts half of it so the square is
        /// centred on its point.
        /// </summary>
        private const double HOT_POINT_SIZE = 8;
        /// <summary>
        /// IsHighlighted draws the stroke this many times the thickness InitPath recorded, so 1.5
        /// becomes 3.
        /// </summary>
        private const double HIGHLIGHT_THICKNESS_FACTOR = 2;

        /// <summary>
        /// Changing X or Y calls OnPositionChanged, which moves pathThumb; Y below works the same
        /// way.
        /// </summary>
        public static readonly DependencyProperty XProperty = DependencyProperty.Register(
            nameof(X), typeof(double), typeof(RedPencilObjectControl), new PropertyMetadata(0.0, OnPositionChanged));

        public static readonly DependencyProperty YProperty = DependencyProperty.Register(
            nameof(Y), typeof(double), typeof(RedPencilObjectControl), new PropertyMetadata(0.0, OnPositionChanged));

        private readonly Size _pageSize;
        private readonly Guid _annotationId;
        private readonly AnnotationCommandsHelper _commandsHelper;
        /// <summary>
        /// Read together with IsReadOnly and GeometryKind by UpdateHotPoints to decide whether the
        /// hot points show.
        /// </summary>
        private bool _isSelected;
        private bool _isHighlighted;
        private double _defaultThickness;
        /// <summary>
        /// Line ends in page units, set by SetControlPointCoordinates and changed in place by
        /// MoveControlPoint through ref.
        /// </summary>
        private Point _start;
        private Point _end;

        /// <summary>
        /// Holds the figure: the template presents its Tag, which UpdatePath sets to the current
        /// Path.
        /// </summary>
        public readonly Thumb pathThumb = new Thumb();
        public readonly Thumb startHotPoint = CreateHotPoint(Cursors.SizeAll);
        public readonly Thumb middleHotPoint = CreateHotPoint(Cursors.SizeAll);
        public readonly Thumb endHotPoint = CreateHotPoint(Cursors.SizeAll);

        /// <summary>
        /// The hot points are added after pathThumb, so they sit above the figure and get the mouse
        /// first where they overlap.
        /// </summary>
        public RedPencilObjectControl(Size pageSize, Guid annotationId, bool textNoteAdded, AnnotationCommandsHelper commandsHelper)
        {
            _pageSize = pageSize;
            _annotationId = annotationId;
            _commandsHelper = commandsHelper;
            TextNoteAdded = textNoteAdded;

            // Starts at scale 1 and is exposed so the figure can be scaled from outside.
            RedPencilScaleTransform = new ScaleTransform(1, 1);
            RenderTransform = RedPencilScaleTransform;

            pathThumb.Template = CreatePathTemplate();
            pathThumb.DragDelta += OnPathDragDelta;
            pathThumb.DragCompleted += OnDragCompleted;
            // Preview runs before the thumb starts its drag, so pressing on the figure selects it
            // and raises ItemSelected even when no drag follows.
            pathThumb.PreviewMouseLeftButtonDown += (s, e) => Select(true);
            pathThumb.MouseRightButtonUp += OnMouseRightButtonUp;
            Children.Add(pathThumb);

            // Each end handle moves only its own end; the middle handle moves the whole figure.
            startHotPoint.DragDelta += (s, e) => MoveControlPoint(ref _start, e);
            endHotPoint.DragDelta += (s, e) => MoveControlPoint(ref _end, e);
            middleHotPoint.DragDelta += OnPathDragDelta;
            foreach (var hotPoint in new[] { startHotPoint, middleHotPoint, endHotPoint })
            {
                hotPoint.DragCompleted += OnDragCompleted;
                Children.Add(hotPoint);
            }
            // _isSelected is still false here, so this collapses all three hot points.
            UpdateHotPoints();
        }

        public event EventHandler<SelectedRedPencilArgs> ItemSelected;
        public event EventHandler PositioningComplete;
        public event DragDeltaEventHandler DragDelta;
        public event EventHandler RequestHideNote;

        public ScaleTransform RedPencilScaleTransform { get; }

        public Path Path { get; private set; }

        public Brush DefaultBrush { get; private set; }

        public bool IsReadOnly { get; set; }

        public int Counter { get; set; }

        /// <summary>
        /// Whether a text note hangs on the figure; only then can the note be hidden from it.
        /// </summary>
        public bool TextNoteAdded { get; set; }

        public GeometryKind GeometryKind { get; set; }

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public bool IsSelected => _isSelected;

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                // Before any figure is set there is no Path to restyle, so only the flag changes.
                if (Path != null)
                    Path.StrokeThickness = value ? _defaultThickness * HIGHLIGHT_THICKNESS_FACTOR : _defaultThickness;
            }
        }

        /// <summary>
        /// Takes the figure as stored: its geometry in page units. The thumb is placed at the
        /// geometry's top left and the figure drawn relative to it.
        /// </summary>
        public void InitPath(Path path)
        {
            DefaultBrush = path.Stroke;
            _defaultThickness = path.StrokeThickness;
            UpdatePath(path);
        }

        public void UpdatePath(Path path)
        {
            // Bounds are taken before the copy is shifted, so they hold the figure's page
            // position; a stroke from (10,20) to (50,5) gives left 10 and top 5.
            var bounds = path.Data.Bounds;
            // The transform is set on an unfrozen copy, so the caller's geometry stays as it is.
            var data = path.Data.CloneCurrentValue();
            // Moves the copy so its top left is at 0,0 in the thumb; X and Y give the page
            // position.
            data.Transform = new TranslateTransform(-bounds.Left, -bounds.Top);
            // A transparent fill, unlike a null one, makes the figure's inside take clicks as well
            // as its stroke.
            Path = new Path
            {
                Data = data,
                Stroke = path.Stroke,
                StrokeThickness = path.StrokeThickness,
                Fill = path.Fill ?? Brushes.Transparent
            };
            pathThumb.Tag = Path;
            UpdatePathPresenter();
        }

        /// <summary>
        /// Puts the hot points on the figure's first and last points (page units); a line also
        /// gets its middle.
        /// </summary>
        public void SetControlPointCoordinates(Geometry geometry)
        {
            // Flattening turns curves into straight segments, so the end can be read from line
            // points.
            var flattened = geometry.GetFlattenedPathGeometry();
            var figure = flattened.Figures.FirstOrDefault();
            if (figure == null)
                return;
            _start = figure.StartPoint;
            // The last of the polyline points, with any single line segment points after them,
            // becomes the end.
            var last = figure.Segments.OfType<PolyLineSegment>().SelectMany(s => s.Points)
                .Concat(figure.Segments.OfType<LineSegment>().Select(s => s.Point)).LastOrDefault();
            // A figure with no segments gets its end on its start, so all three hot points meet
            // there.
            _end = figure.Segments.Count == 0 ? _start : last;
            UpdateHotPoints();
        }

        public void Select(bool raiseItemSelected)
        {
            _isSelected = true;
            UpdateHotPoints();
            if (raiseItemSelected)
                ItemSelected?.Invoke(this, new SelectedRedPencilArgs(null, false));
        }

        /// <summary>
        /// Selected from the annotation's text: the figure is shown selected without touching the
        /// other selected figures of its group.
        /// </summary>
        public void SelectFromTextDescription()
        {
            _isSelected = true;
            UpdateHotPoints();
            ItemSelected?.Invoke(this, new SelectedRedPencilArgs(null, true));
        }

        public void Unselect()
        {
            _isSelected = false;
            UpdateHotPoints();
        }

        /// <summary>
        /// Moves the figure with a drag started elsewhere (another figure of the same selection).
        /// </summary>
        public void Drag(DragDeltaEventArgs e)
        {
            // Unlike OnPathDragDelta this raises no DragDelta, so a drag passed on from another
            // figure does not come back.
            if (IsReadOnly)
                return;
            Move(e.HorizontalChange, e.VerticalChange);
        }

        private void OnPathDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsReadOnly)
                return;
            Move(e.HorizontalChange, e.VerticalChange);
            DragDelta?.Invoke(this, e);
        }

        /// <summary>
        /// Only the top left is clamped: with a page width of 600, X of 590 and dx of 20 gives X of
        /// 600, and the figure can still reach past the page's edge.
        /// </summary>
        private void Move(double dx, double dy)
        {
            // The figure stays on its page.
            X = Math.Max(0, Math.Min(_pageSize.Width, X + dx));
            Y = Math.Max(0, Math.Min(_pageSize.Height, Y + dy));
        }

        /// <summary>
        /// Only lines have movable ends; for other kinds the hot points stay hidden and this does
        /// nothing.
        /// </summary>
        private void MoveControlPoint(ref Point point, DragDeltaEventArgs e)
        {
            if (IsReadOnly || GeometryKind != GeometryKind.Line)
                return;
            point = new Point(point.X + e.HorizontalChange, point.Y + e.VerticalChange);
            // The geometry is rebuilt from both ends in page units, and UpdatePath shifts it back
            // to its own top left.
            var line = new LineGeometry(_start, _end);
            UpdatePath(new Path { Data = line, Stroke = Path?.Stroke ?? DefaultBrush, StrokeThickness = _defaultThickness });
            // Placing the thumb at the new bounds keeps the unchanged end where it was on the
            // page.
            X = line.Bounds.Left;
            Y = line.Bounds.Top;
            UpdateHotPoints();
        }

        /// <summary>
        /// Shared by pathThumb and all three hot points, so any finished drag of an editable figure
        /// raises PositioningComplete once.
        /// </summary>
        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (IsReadOnly)
                return;
            PositioningComplete?.Invoke(this, EventArgs.Empty);
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A right click on a figure that carries a note hides the note.
            if (!TextNoteAdded)
                return;
            RequestHideNote?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
        }

        /// <summary>
        /// Static because the property metadata takes a static callback; d is always the control
        /// whose X or Y changed.
        /// </summary>
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RedPencilObjectControl)d).UpdatePathPresenter();
        }

        private void UpdatePathPresenter()
        {
            SetLeft(pathThumb, X);
            SetTop(pathThumb, Y);
        }

        private void UpdateHotPoints()
        {
            // The hot points show only on a selected line that can be edited.
            var visible = _isSelected && !IsReadOnly && GeometryKind == GeometryKind.Line;
            PlaceHotPoint(startHotPoint, _start, visible);
            PlaceHotPoint(endHotPoint, _end, visible);
            // The middle handle sits halfway between the ends: (10,20) and (50,5) give (30,12.5).
            PlaceHotPoint(middleHotPoint, new Point((_start.X + _end.X) / 2, (_start.Y + _end.Y) / 2), visible);
        }

        private static void PlaceHotPoint(Thumb hotPoint, Point point, bool visible)
        {
            hotPoint.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            SetLeft(hotPoint, point.X - HOT_POINT_SIZE / 2);
            SetTop(hotPoint, point.Y - HOT_POINT_SIZE / 2);
        }

        private static Thumb CreateHotPoint(Cursor cursor)
        {
            return new Thumb { Width = HOT_POINT_SIZE, Height = HOT_POINT_SIZE, Cursor = cursor, Visibility = Visibility.Collapsed };
        }

        /// <summary>
        /// Built in code, with no resource file, and bound to Tag so replacing Path also replaces
        /// the figure shown.
        /// </summary>
        private static ControlTemplate CreatePathTemplate()
        {
            // The thumb shows the figure it holds in its Tag and nothing else.
            var template = new ControlTemplate(typeof(Thumb));
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(TagProperty));
            template.VisualTree = presenter;
            return template;
        }
    }
}
