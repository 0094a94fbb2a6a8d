/*
 * Draws a dimension-style length measurement on one document page: two endpoint thumbs, a main
 * line offset sideways from the measured segment, two extension lines, and a centered text label.
 * Geometry is kept in page units, and a scale transform maps it to the page view; thumbs and text
 * get the inverse scale so they keep a fixed screen size. While being created, the end point
 * follows the mouse. A left click on the end thumb finishes creation through StopCreate. A right
 * click clears IsCreated, so the later StopCreate raises DeleteEvent. The selected control holds a
 * local copy of the measure settings and refreshes it when the shared settings panel changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.AreaCalculation.Measure;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    public partial class LengthCalculationControl : UserControl, ICalculationControl, IDisposable
    {
        public static readonly DependencyProperty AutomationIdLengthCalculationProperty =
            DependencyProperty.Register("AutomationIdLengthCalculation", typeof(string), typeof(LengthCalculationControl),
                new UIPropertyMetadata(""));

        /// <summary>
        /// Gap in page units between a measured point and its extension line. It is also how far
        /// the extension line runs past the main line, and the smallest allowed magnitude of
        /// _lengthLines.
        /// </summary>
        private const double OFFSET = 10;
        private readonly IMeasureSettingsPanel _measureSettings;
        private MeasureType _measureType;
        /// <summary>
        /// Private copy of the panel's settings, so this measurement keeps its own unit while other
        /// measurements change theirs.
        /// </summary>
        private IMeasureSettings _localMeasureSettings;
        private readonly Size _pageSize;
        private DocumentPageView _pageView;
        private readonly MeasureSnap _snap;
        private readonly SnapMarker _snapMarker;
        private bool _isSelected;
        /// <summary>
        /// Filled by CalculateEndLine with the unit perpendicular along which the dimension line is
        /// shifted.
        /// </summary>
        private double _cosAlpha;
        private double _sinAlpha;
        /// <summary>
        /// Angle in degrees, in the range [0, 360), set in CalculateEndLine and used to choose the
        /// sign of a middle-thumb drag.
        /// </summary>
        private double _angle;
        private const int POINT_SIZE = 8;
        /// <summary>
        /// Signed distance in page units from the measured segment to the main line. Its sign picks
        /// the side of the segment, and MiddlePointOnDragDelta keeps it within ±500 and outside
        /// (-10, 10).
        /// </summary>
        private double _lengthLines = 30;

        public event EventHandler SelectedEvent;
        public event EventHandler DeleteEvent;
        public event EventHandler CreatedEvent;

        public int PageNumber
        {
            get { return _pageView.PageNumber; }
        }

        public bool IsCreated { get; private set; }

        public Visual Visual
        {
            get { return this; }
        }

        public LengthCalculationControl(DocumentPageView pageView, Point position, IMeasureSettingsPanel measureSettings, int zIndex, MeasureSnap snap)
        {
            _pageView = pageView;
            _snap = snap;
            _measureSettings = measureSettings;
            // Fetched before InitializeComponent, so it is ready before any settings-dependent
            // code runs.
            _localMeasureSettings = _measureSettings.GetMeasureSettings(_measureType).GetCopy();
            InitializeComponent();

            _pageSize = new Size(_pageView.DocumentPage.Size.Width, _pageView.DocumentPage.Size.Height);
            // Sets the scale before the click is converted, because the click position arrives in
            // view pixels.
            OnScaleChanged(_pageView.RenderSize, _pageSize);

            // Lines and hit areas sit one layer below the thumbs, and the label sits above them,
            // so thumbs stay draggable and text stays readable.
            Panel.SetZIndex(mainLine, zIndex - 1);

            Panel.SetZIndex(startLine, zIndex - 1);
            Panel.SetZIndex(endLine, zIndex - 1);
            Panel.SetZIndex(clickableAreaMain, zIndex - 1);
            Panel.SetZIndex(clickableAreaStart, zIndex - 1);
            Panel.SetZIndex(clickableAreaEnd, zIndex - 1);
            Panel.SetZIndex(startHotPoint, zIndex);
            Panel.SetZIndex(startMiddleHotPoint, zIndex);
            Panel.SetZIndex(endHotPoint, zIndex);
            Panel.SetZIndex(endMiddleHotPoint, zIndex);
            Panel.SetZIndex(textBlock, zIndex + 1);

            _snapMarker = new SnapMarker(rootCanvas, zIndex + 2, _snap);

            // Converts the click to page units by dividing by the scale, then snaps it. Start and
            // end both begin at that point, so Calculation skips drawing until the mouse moves
            // away.
            position = SnapPoint(new Point(position.X / Scale, position.Y / Scale));
            SetThumbPosition(startHotPoint, position);
            SetThumbPosition(endHotPoint, position);
            SetThumbPosition(startMiddleHotPoint, position);
            SetThumbPosition(endMiddleHotPoint, position);
            _pageView.SizeChanged += OnSizeChanged;
            _pageView.MouseMove += PageViewOnMouseMove;
            _pageView.MouseRightButtonDown += PageViewOnRightMouseDown;
            // The mouse-move handler is also attached to both endpoint thumbs, not only the page,
            // so the end point keeps tracking while the pointer is over them.
            startHotPoint.MouseMove += PageViewOnMouseMove;
            endHotPoint.MouseMove += PageViewOnMouseMove;
            // The end thumb sits under the cursor while creating, so its preview left click is
            // what completes creation.
            endHotPoint.PreviewMouseLeftButtonDown += PageViewOnLeftMouseDown;
            endHotPoint.PreviewMouseRightButtonDown += PageViewOnRightMouseDown;
            startHotPoint.DragCompleted += PointOnDragCompleted;
            endHotPoint.DragCompleted += PointOnDragCompleted;

            IsSelected = true;

            Cursor = PageCursor.LoadCursor("Welletec.Pilot.XpsRender.Resources.calcLength.cur");
            ForceCursor = true;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // SelectedEvent is raised before the visuals change, so listeners can deselect
                // other controls first.
                if (value)
                {
                    RaiseOnSelect();
                }

                SetVisibility(value);
                _isSelected = value;
                
                if (_isSelected)
                {
                    SetLineColorAndThickness(AreaCalculationConstans.SelectBrush, 3);
                    // Removing before adding keeps a single subscription when IsSelected is set to
                    // true repeatedly.
                    _measureSettings.Changed -= ChangeMeasureSettings;
                    _measureSettings.Changed += ChangeMeasureSettings;
                }
                else
                {
                    SetLineColorAndThickness(AreaCalculationConstans.DefaultBrush, 2);
                    _measureSettings.Changed -= ChangeMeasureSettings;
                    Cursor = Cursors.Arrow;
                }
            }
        }

        private void SetLineColorAndThickness(Brush brush, int thickness)
        {
            // Before creation, the lines keep the plain thickness set by OnScaleChanged, and
            // selection or hover styling is ignored.
            if (!IsCreated)
            {
                return;
            }

            mainLine.Stroke = brush;
            // Dividing by the scale keeps the screen width constant: 3 pixels at scale 1.5 becomes
            // 2 page units.
            mainLine.StrokeThickness = thickness / scaleTransform.ScaleX;
            startLine.Stroke = brush;
            startLine.StrokeThickness = thickness / scaleTransform.ScaleX;
            endLine.Stroke = brush;
            endLine.StrokeThickness = thickness / scaleTransform.ScaleX;
        }

        private double PointSize
        {
            // Thumb size in page units, so thumbs render 8 pixels wide after their inverse
            // transform.
            get { return POINT_SIZE / scaleTransform.ScaleX; }
        }

        private double Scale
        {
            get { return scaleTransform.ScaleX; }
        }

        private double StartPointX
        {
            get { return startHotPoint.CenterX; }
        }

        private double StartPointY
        {
            get { return startHotPoint.CenterY; }
        }

        private double EndPointX
        {
            get { return endHotPoint.CenterX; }
        }

        private double EndPointY
        {
            get { return endHotPoint.CenterY; }
        }

        public string AutomationIdLengthCalculation
        {
            get { return (string) GetValue(AutomationIdLengthCalculationProperty); }
        }

        private void Calculation()
        {
            // Coincident endpoints would make vector lengths zero and turn the cosine into NaN, so
            // nothing is redrawn.
            if (Math.Abs(EndPointX - StartPointX) < 0.01 && Math.Abs(EndPointY - StartPointY) < 0.01)
            {
                return;
            }

            // The start side must run first: CalculateEndLine builds the main hit area from
            // mainLine.X1/Y1, which the start side sets. CalcLength then reads both ends of the
            // main line.
            CalculateStartLine();
            CalculateEndLine();

            CalcLength();
        }

        /// <summary>
        /// Builds the start extension line and the start of the main line. The reference vector is
        /// vertical and flips with the segment direction, which gives a perpendicular with a
        /// non-negative sine. A positive _lengthLines therefore always moves the line toward
        /// smaller Y. Example: start (0,0), end (10,0), _lengthLines 30 gives cos 0 and sin 1, an
        /// extension line from (0,-10) to (0,-50), and the main line starting at (0,-40).
        /// </summary>
        private void CalculateStartLine()
        {
            var vectorLength = Math.Sqrt(Math.Pow(EndPointX - StartPointX, 2) +
                                         Math.Pow(EndPointY - StartPointY, 2));
            var extraPoint = new Point(EndPointX, EndPointY + vectorLength);
            if (StartPointX > EndPointX)
            {
                extraPoint = new Point(EndPointX, EndPointY - vectorLength);
            }

            var extraVector = new Vector(EndPointX - extraPoint.X, EndPointY - extraPoint.Y);

            var vector = new Vector(EndPointX - StartPointX, EndPointY - StartPointY);
            var cosAlpha = Vector.Multiply(extraVector, vector) / (extraVector.Length * vector.Length);
            var sinAlpha = Math.Sqrt(Math.Max(0, 1 - Math.Pow(cosAlpha, 2)));

            var offset = OFFSET;
            // With a negative _lengthLines the gap flips too. At -30 the extension runs from
            // start+10 to start+50 along the perpendicular, mirroring the positive case.
            if (_lengthLines < 0)
            {
                offset = -offset;
            }

            var newX = StartPointX - offset * cosAlpha;
            var newY = StartPointY - offset * sinAlpha;
            startLine.X1 = newX;
            startLine.Y1 = newY;

            double mainNewX = StartPointX - (_lengthLines + offset) * cosAlpha;
            double mainNewY = StartPointY - (_lengthLines + offset) * sinAlpha;
            mainLine.X1 = mainNewX;
            mainLine.Y1 = mainNewY;

            var endNewX = StartPointX - (_lengthLines + 2 * offset) * cosAlpha;
            var endNewY = StartPointY - (_lengthLines + 2 * offset) * sinAlpha;
            startLine.X2 = endNewX;
            startLine.Y2 = endNewY;

            // A wide transparent geometry over the thin line makes it easy to click. It is 20
            // pixels on screen at any zoom.
            clickableAreaStart.Data = new LineGeometry(new Point(startLine.X1, startLine.Y1), new Point(startLine.X2, startLine.Y2));
            clickableAreaStart.StrokeThickness = 20 / scaleTransform.ScaleX;

            Canvas.SetLeft(startMiddleHotPoint, mainNewX - PointSize / 2);
            Canvas.SetTop(startMiddleHotPoint, mainNewY - PointSize / 2);

        }

        /// <summary>
        /// Mirrors CalculateStartLine from the end point. The reference vector is built from the
        /// start point with the opposite sign, so it yields the same perpendicular, and the two
        /// extension lines stay parallel.
        /// </summary>
        private void CalculateEndLine()
        {
            var vectorLength = Math.Sqrt(Math.Pow(EndPointX - StartPointX, 2) +
                                         Math.Pow(EndPointY - StartPointY, 2));
            var extraPoint = new Point(StartPointX, StartPointY - vectorLength);
            if (StartPointX > EndPointX)
            {
                extraPoint = new Point(StartPointX, StartPointY + vectorLength);
            }

            var extraVector = new Vector(StartPointX - extraPoint.X, StartPointY - extraPoint.Y);

            var vector = new Vector(StartPointX - EndPointX, StartPointY - EndPointY);

            // Example: start (0,0) and end (10,0) give atan2(0,-10) = 180°, so the angle is 90.
            // The raw value falls in [90, 450), and % 360 folds it into [0, 360).
            var angle = 270 - Math.Atan2(StartPointY - EndPointY, StartPointX - EndPointX) * 180 / Math.PI;
            _angle = angle % 360;

            _cosAlpha = Vector.Multiply(extraVector, vector) / (extraVector.Length * vector.Length);
            _sinAlpha = Math.Sqrt(Math.Max(0, 1 - Math.Pow(_cosAlpha, 2)));

            var offset = OFFSET;
            if (_lengthLines < 0)
            {
                offset = -offset;
            }

            var endNewX = EndPointX - offset * _cosAlpha;
            var endNewY = EndPointY - offset * _sinAlpha;
            endLine.X1 = endNewX;
            endLine.Y1 = endNewY;

            var mainNewX = EndPointX - (_lengthLines + offset) * _cosAlpha;
            var mainNewY = EndPointY - (_lengthLines + offset) * _sinAlpha;
            mainLine.X2 = mainNewX;
            mainLine.Y2 = mainNewY;

            clickableAreaMain.Data = new LineGeometry(new Point(mainLine.X1, mainLine.Y1), new Point(mainLine.X2, mainLine.Y2));
            clickableAreaMain.StrokeThickness = 20 / scaleTransform.ScaleX;

            var startNewX = EndPointX - (_lengthLines + 2 * offset) * _cosAlpha;
            var startNewY = EndPointY - (_lengthLines + 2 * offset) * _sinAlpha;
            endLine.X2 = startNewX;
            endLine.Y2 = startNewY;

            clickableAreaEnd.Data = new LineGeometry(new Point(endLine.X1, endLine.Y1), new Point(endLine.X2, endLine.Y2));
            clickableAreaEnd.StrokeThickness = 20 / scaleTransform.ScaleX;

            Canvas.SetLeft(endMiddleHotPoint, mainNewX - PointSize / 2);
            Canvas.SetTop(endMiddleHotPoint, mainNewY - PointSize / 2);
        }

        private void CalcLength()
        {
            // Both main-line ends are shifted by the same vector, so their distance equals the
            // measured segment length in page units.
            var start = new Point(mainLine.X1, mainLine.Y1);
            var end = new Point(mainLine.X2, mainLine.Y2);

            var text = LengthCalculator.CalculateLength(start, end, _localMeasureSettings);

            textBlock.Text = String.Format("{0} {1}", text, _localMeasureSettings.SelectedMeasure.ShortName);
            
            UpdateTextBlockPosition();
        }

        private void UpdateTextBlockPosition()
        {
            // Averages the canvas positions of the two middle thumbs, which lie on the main line,
            // to place the label at its center.
            Point topCenter = new Point(Canvas.GetLeft(startMiddleHotPoint), Canvas.GetTop(startMiddleHotPoint));
            Point bottomCenter = new Point(Canvas.GetLeft(endMiddleHotPoint), Canvas.GetTop(endMiddleHotPoint));
            double midX = (topCenter.X + bottomCenter.X) / 2;
            double midY = (topCenter.Y + bottomCenter.Y) / 2;
            // The label has an inverse scale, so its page-unit size is ActualWidth / Scale. Half
            // of that is subtracted to center it.
            Canvas.SetLeft(textBlock, midX - textBlock.ActualWidth / Scale / 2);
            Canvas.SetTop(textBlock, midY  - textBlock.ActualHeight / Scale / 2);
        }

        /// <summary>
        /// Adds a page-unit delta and clamps the result to [0, page width]. For example, 590 + 20
        /// on a 600-wide page returns 600.
        /// </summary>
        private double CorrectX(double value, double horizontalChange)
        {
            var newValue = value + horizontalChange;
            if (newValue > _pageView.DocumentPage.Size.Width)
            {
                return _pageView.DocumentPage.Size.Width;
            }
            if (newValue < 0)
            {
                return 0;
            }
            return newValue;
        }

        private double CorrectY(double value, double verticalChange)
        {
            var newValue = value + verticalChange;
            if (newValue > _pageView.DocumentPage.Size.Height)
            {
                return _pageView.DocumentPage.Size.Height;
            }
            if (newValue < 0)
            {
                return 0;
            }
            return newValue;
        }

        /// <summary>
        /// Clamps a point into the page rectangle, for mouse positions that lie outside the page
        /// during creation.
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
            if (DeleteEvent != null)
            {
                DeleteEvent(this, EventArgs.Empty);
            }
        }

        private void StartPointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Drag deltas are in view pixels, so they are divided by the scale before being added
            // to the stored center. The result is then constrained relative to the opposite
            // endpoint.
            double newX = CorrectX(startHotPoint.CenterX, e.HorizontalChange / Scale);
            double newY = CorrectY(startHotPoint.CenterY, e.VerticalChange / Scale);
            var corrected = ConstrainPoint(new Point(newX, newY), new Point(EndPointX, EndPointY));
            SetThumbPosition(startHotPoint, corrected);
            Calculation();
        }

        private void EndPointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            double newX = CorrectX(endHotPoint.CenterX, e.HorizontalChange / Scale);
            double newY = CorrectY(endHotPoint.CenterY, e.VerticalChange / Scale);
            var corrected = ConstrainPoint(new Point(newX, newY), new Point(StartPointX, StartPointY));
            SetThumbPosition(endHotPoint, corrected);
            Calculation();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The page-unit length does not change with zoom, so only the geometry and label
            // position are redone, not the text.
            OnScaleChanged(e.NewSize, _pageSize);
            CalculateStartLine();
            CalculateEndLine();
            UpdateTextBlockPosition();
        }

        private void OnScaleChanged(Size newSize, Size pageSize)
        {
            // AdornerHelper updates scaleTransform from the view and page sizes, and every value
            // below uses the new scale.
            AdornerHelper.UpdateScaleTransform(newSize, pageSize, scaleTransform);

            // Resets the plain thickness even when selected, so the selected thickness is not kept
            // after a resize.
            startLine.StrokeThickness = mainLine.StrokeThickness = endLine.StrokeThickness = 2 / Scale;

            // One shared inverse transform undoes the zoom for the thumbs and label, keeping their
            // on-screen size fixed.
            var inverseTransform = new ScaleTransform(1 / Scale, 1 / Scale);

            startHotPoint.RenderTransform = inverseTransform;
            startMiddleHotPoint.RenderTransform = inverseTransform;
            endHotPoint.RenderTransform = inverseTransform;
            endMiddleHotPoint.RenderTransform = inverseTransform;

            textBlock.RenderTransform = inverseTransform;

            // PointSize changed with the scale, so the thumbs are re-placed around their unchanged
            // centers.
            SetThumbPosition(startHotPoint, new Point(StartPointX, StartPointY));
            SetThumbPosition(endHotPoint, new Point(EndPointX, EndPointY));
        }

        /// <summary>
        /// Moves the main line closer or farther by turning the drag into a change of _lengthLines.
        /// The sign depends on _angle. Example: a left-to-right horizontal segment has _angle 90,
        /// which lies in (0, 180), so the offset is added.
        /// </summary>
        private void MiddlePointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            var radianAngle = Math.PI * Math.Abs(_angle) / 180;
            var offset = AdornerHelper.GetOffset(e, radianAngle);

            double newValue;
            if (_angle < 180 && _angle > 0)
            {
                newValue = _lengthLines + (offset.X / Scale + offset.Y / Scale);
            }
            else
            {
                newValue = _lengthLines - (offset.X / Scale + offset.Y / Scale);
            }

            double maxNewValue = newValue;
            // Taken from the current value so that snapping near zero keeps the line on its
            // present side.
            var negative = _lengthLines <= 0 ? -1 : 1;
            CalcNewValue(negative, newValue, ref maxNewValue);

            // A drag that would put the line more than 500 page units away is ignored completely,
            // not clamped.
            if (maxNewValue > 500 || maxNewValue < -500)
            {
                return;
            }

            _lengthLines = maxNewValue;
            Calculation();
        }

        /// <summary>
        /// Values inside [-10, 10] are replaced by 10 with the previous sign. From 12, a drag to 4
        /// gives 10; from -12, a drag to 4 gives -10. To cross sides, a single step must jump past
        /// that band.
        /// </summary>
        private void CalcNewValue(double negative, double newValue, ref double maxNewValue)
        {
            if (newValue >= 0 && newValue <= Math.Abs(OFFSET))
            {
                maxNewValue = Math.Abs(OFFSET) * negative;
            }
            if (newValue < 0 && newValue >= -Math.Abs(OFFSET))
            {
                maxNewValue = Math.Abs(OFFSET) * negative;
            }
        }

        private void OnCreated()
        {
            if (CreatedEvent != null)
            {
                CreatedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Creation-time tracking: the cursor is converted to page units, clamped to the page, and
        /// snapped or ortho-corrected against the start point, then becomes the end point.
        /// </summary>
        private void PageViewOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            var cursorPointPosition = mouseEventArgs.GetPosition(_pageView);
            var point = new Point(cursorPointPosition.X / Scale, cursorPointPosition.Y / Scale);
            point = CorrectPoint(point);
            point = ConstrainPoint(point, new Point(StartPointX, StartPointY));
            // Ignores positions on the start point, so the geometry never collapses to zero
            // length.
            if (Math.Abs(point.X - StartPointX) < 0.01 && Math.Abs(point.Y - StartPointY) < 0.01)
            {
                return;
            }
            SetThumbPosition(endHotPoint, point);
            Calculation();
        }

        /// <summary>
        /// Ortho mode replaces snapping and hides any snap marker. Otherwise the point snaps with
        /// the anchor passed as the previous point.
        /// </summary>
        private Point ConstrainPoint(Point position, Point anchor)
        {
            if (!OrthoHelper.IsActive)
            {
                return SnapPoint(position, anchor);
            }
            _snapMarker.Hide();
            return OrthoHelper.Correct(position, anchor);
        }

        private Point SnapPoint(Point position, Point? previous = null)
        {
            SnapKind snapKind;
            // Snapping works in page units and gets the scale, and the marker is shown at every
            // snapped result.
            var snapped = _snap.Snap(_pageView, position, Scale, previous, out snapKind);
            _snapMarker.Show(snapped, snapKind, Scale);
            return snapped;
        }

        private void PointOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _snapMarker.Hide();
        }

        /// <summary>
        /// Canvas left/top place the thumb's corner, so half its size is subtracted.
        /// CenterX/CenterY keep the exact point, and these are the endpoint state the geometry
        /// reads.
        /// </summary>
        private void SetThumbPosition(ThumbEx point, Point position)
        {
            Canvas.SetLeft(point, position.X - PointSize / 2);
            Canvas.SetTop(point, position.Y - PointSize / 2);
            point.CenterX = position.X;
            point.CenterY = position.Y;
        }

        private void LineOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            IsSelected = true;
        }

        private void RaiseOnSelect()
        {
            var handler = SelectedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only subscribed while selected. It reloads the settings copy and redraws the text in the
        /// new unit.
        /// </summary>
        private void ChangeMeasureSettings(object sender, EventArgs e)
        {
            _localMeasureSettings = _measureSettings.GetMeasureSettings(_measureType).GetCopy();
            CalcLength();
        }

        private void SetVisibility(bool isVisible)
        {
            var newVisibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            // The four thumbs are collapsed when deselected, which leaves only the lines and
            // label.
            startHotPoint.Visibility = startMiddleHotPoint.Visibility = endMiddleHotPoint.Visibility = endHotPoint.Visibility = newVisibility;
            if (isVisible)
            {
                _measureSettings.Show(_measureType, _localMeasureSettings);
            }
            else
            {
                // Hides the shared panel only when it shows this control's measure type, so a
                // panel opened for another type stays open.
                if (_measureSettings.MeasureType == _measureType)
                {
                    _measureSettings.Hide();
                }
            }
        }

        private void PageViewOnRightMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks creation as cancelled and tells listeners. The later StopCreate sees IsCreated
            // false and raises DeleteEvent.
            IsCreated = false;
            OnCreated();
        }

        private void PageViewOnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // After creation, the page click handler added by SetPageView only deselects.
            if (IsCreated)
            {
                IsSelected = false;
                return;
            }
            IsCreated = true;
            StopCreate();
            OnCreated();
        }

        public void SetHitTestVisible(bool isHitTestVisible)
        {
            mainLine.IsHitTestVisible = isHitTestVisible;
            endLine.IsHitTestVisible = isHitTestVisible;
            startLine.IsHitTestVisible = isHitTestVisible;
            startHotPoint.IsHitTestVisible = isHitTestVisible;
            startMiddleHotPoint.IsHitTestVisible = isHitTestVisible;
            endMiddleHotPoint.IsHitTestVisible = isHitTestVisible;
            endHotPoint.IsHitTestVisible = isHitTestVisible;
            textBlock.IsHitTestVisible = isHitTestVisible;
            clickableAreaMain.IsHitTestVisible = isHitTestVisible;
            clickableAreaStart.IsHitTestVisible = isHitTestVisible;
            clickableAreaEnd.IsHitTestVisible = isHitTestVisible;
        }

        /// <summary>
        /// Ends creation mode: it drops every creation-time mouse handler, hides the snap marker,
        /// and deselects. Removal happens before deselecting, so later mouse moves no longer drag
        /// the end point.
        /// </summary>
        public void StopCreate()
        {
            _snapMarker.Hide();
            _pageView.MouseMove -= PageViewOnMouseMove;
            startHotPoint.MouseMove -= PageViewOnMouseMove;
            endHotPoint.MouseMove -= PageViewOnMouseMove;
            endHotPoint.PreviewMouseLeftButtonDown -= PageViewOnLeftMouseDown;
            endHotPoint.PreviewMouseRightButtonDown -= PageViewOnRightMouseDown;
            _pageView.MouseLeftButtonDown -= PageViewOnLeftMouseDown;
            _pageView.MouseRightButtonDown -= PageViewOnRightMouseDown;
            IsSelected = false;
            if (!IsCreated)
            {
                OnMenuItemDeleteClick(this, null);
            }
        }

        /// <summary>
        /// Moves the size subscription to the new page view and adds the left-click handler that
        /// deselects once created.
        /// </summary>
        public void SetPageView(DocumentPageView pageView)
        {
            _pageView.SizeChanged -= OnSizeChanged;
            _pageView = pageView;
            _pageView.SizeChanged += OnSizeChanged;
            _pageView.MouseLeftButtonDown += PageViewOnLeftMouseDown;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover coloring applies only to unselected controls, so the selected color is not
            // overwritten.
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

        public void Dispose()
        {
            // Only the page view's SizeChanged subscription is removed here.
            if (_pageView != null)
            {
                _pageView.SizeChanged -= OnSizeChanged;
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the control's own layout Arrange.
        /// </summary>
        void ICalculationControl.Arrange(Rect rect)
        {
            Arrange(rect);
        }

        Size ICalculationControl.DesiredSize => this.DesiredSize;
    }
}
