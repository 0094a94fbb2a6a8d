/*
 * Lets the user mark up one rendered document page by hosting an InkCanvas over it as the
 * adorner's only visual child. In pencil mode the canvas collects freehand ink. In the shape
 * modes, clicks place points and mouse moves with no button held redraw a preview shape on the
 * canvas. Finished marks become flattened PathGeometry, scaled from canvas pixels back to page
 * units through the inverse of the shared _scaleTransform, and are handed to PathAdded subscribers
 * with the page view and drawing mode. Dependency properties select mode, colour, thickness and
 * line endings, and turning a markup flag off flushes pending ink, polylines and clouds.
 */
namespace Welletec.Pilot.XpsRender.Adorners
{
    using Welletec.Pilot.DataClasses;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Path = System.Windows.Shapes.Path;
    using XpsRender.Tools;
    using XpsRender.Viewer;
    using XpsRender.Annotations;
    internal class PageAdorner : Adorner
    {
        /// <summary>
        /// Holds both the freehand ink strokes and, in its Children, the transient preview shape of
        /// the current drawing mode.
        /// </summary>
        private readonly InkCanvas _inkCanvas;
        /// <summary>
        /// Loaded once from an embedded resource and reapplied to the canvas on every mouse move.
        /// </summary>
        private readonly Cursor _redPencilCursor;
        /// <summary>
        /// Ratio between canvas pixels and page units, refreshed on resize; its inverse becomes the
        /// correctionTransform for saved geometry and its ScaleX scales preview stroke widths.
        /// Example: ScaleX 2 turns canvas point (100, 50) into page point (50, 25).
        /// </summary>
        private readonly ScaleTransform _scaleTransform = new ScaleTransform();
        private readonly DocumentPageView _documentPageView;
        /// <summary>
        /// First click of the current shape, in canvas coordinates; rescaled on resize so a
        /// half-drawn shape keeps its place on the page.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Position of the mouse-down that began the current ink stroke or shape; compared with
        /// _movementCheckPoint2 to tell a real drag or second click from a click in place.
        /// </summary>
        private Point? _movementCheckPoint1;
        /// <summary>
        /// Latest mouse-move or second-click position; reset to null once a mark is saved or
        /// filtered.
        /// </summary>
        private Point? _movementCheckPoint2;
        /// <summary>
        /// Vertices clicked after _startPoint for polylines and clouds; emptied once the mark is
        /// emitted or flushed.
        /// </summary>
        private readonly List<Point> _checkPoints = new List<Point>();
        /// <summary>
        /// Distance in canvas pixels that DrawTagCloud uses both to add a new cloud point and to
        /// decide that the outline has come back to its start.
        /// </summary>
        private const int MAX_LENGTH_OF_CHORD_ARC = 30;
        /// <summary>
        /// Radius, in both axes, given to every cloud arc segment.
        /// </summary>
        private const int MAX_SIZE_OF_ARC = 30;
        /// <summary>
        /// True between the first click of a shape and its save or flush; mouse moves draw previews
        /// only while it is set.
        /// </summary>
        private bool _strokeStarted;

        /// <summary>
        /// Builds the canvas, wires its bindings and handlers and adds it as visual child; this
        /// needs a DocumentPageView that already has a paginator and an adorner layer.
        /// </summary>
        public PageAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            var documentPageView = adornedElement as DocumentPageView;
            // Without a paginator or adorner layer the constructor returns early, leaving
            // _inkCanvas and PageCursor null. Clear, layout and rendering check for this.
            if (documentPageView?.DocumentPaginator == null)
                return;

            var adornerLayer = AdornerLayer.GetAdornerLayer(documentPageView);
            if (adornerLayer == null)
                return;

            // PageCursor exists only on the full construction path, so cursor updates do nothing
            // for an adorner that returned early.
            PageCursor = new PageCursor(documentPageView);
            // The canvas starts from the shared default drawing attributes; pencil mouse-downs
            // replace them with a per-stroke clone.
            _inkCanvas = new InkCanvas
            {
                DefaultDrawingAttributes = AnnotationsHelper.DefaultDrawingAttributes,
                Background = new SolidColorBrush(Brushes.Transparent.Color)
            };
            _inkCanvas.SetValue(AutomationProperties.AutomationIdProperty, "AUIDInkCanvas");
            // Each finished ink stroke arrives through StrokesChanged, which drops click-only
            // strokes and may emit the ink.
            _inkCanvas.Strokes.StrokesChanged += StrokesChanged;
            _documentPageView = documentPageView;
            var bindingToEditing = new Binding(nameof(IsEditingEnabled)) { Source = this };

            var bindingToLines = new Binding(nameof(IsRedPencilLineEnabled)) { Source = this };

            var bindingToFigures = new Binding(nameof(IsRedFigureEnabled)) { Source = this };

            // The canvas takes its hit-test visibility from the three markup flags through
            // ThreeBooleanConverter, so whether it receives mouse input follows those flags as
            // that converter combines them.
            var multiBinding = new MultiBinding();
            multiBinding.Bindings.Add(bindingToEditing);
            multiBinding.Bindings.Add(bindingToLines);
            multiBinding.Bindings.Add(bindingToFigures);
            multiBinding.Converter = new ThreeBooleanConverter();

            _inkCanvas.SetBinding(IsHitTestVisibleProperty, multiBinding);
            _inkCanvas.MouseMove += InkCanvasOnMouseMove;
            // Uses the preview mouse-down so shape modes can mark the event handled before the
            // canvas starts an ink stroke.
            _inkCanvas.PreviewMouseLeftButtonDown += InkCanvasOnMouseDown;
            // Ink editing stays off until a pencil mouse-down turns it on, so shape clicks do not
            // leave ink strokes on the canvas.
            _inkCanvas.EditingMode = InkCanvasEditingMode.None;
            // Publishes the canvas's hit-test state as its automation ItemStatus, for example
            // "IsHitTestVisible:True;".
            var automationPropertyBinding = new MultiBinding {StringFormat = "IsHitTestVisible:{0};"};
            automationPropertyBinding.Bindings.Add(new Binding(nameof(IsHitTestVisible)) {Source = _inkCanvas});
            automationPropertyBinding.Bindings.Add(new Binding(nameof(Cursor)) {Source = _inkCanvas});
            _inkCanvas.SetBinding(AutomationProperties.ItemStatusProperty, automationPropertyBinding);

            // The cursor is built while the resource stream is open; the stream is disposed when
            // the using block ends.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Welletec.Pilot.XpsRender.Resources.red_pencil_cursor.cur"))
            {
                _redPencilCursor = new Cursor(stream);
                _inkCanvas.Cursor = _redPencilCursor;
            }
            
            // Without UseCustomCursor the InkCanvas would choose its own cursor per editing mode
            // instead of the red pencil.
            _inkCanvas.UseCustomCursor = true;
            // Resizes rescale pending points, and a Ctrl key release completes ink that was held
            // back while Ctrl was down.
            SizeChanged += AdornerSizeChanged;
            _inkCanvas.KeyUp += InkCanvasOnKeyUp;
            AddVisualChild(_inkCanvas);
        }

        /// <summary>
        /// Pencil mode configures ink and lets the event through to the canvas. Every other mode
        /// consumes the click: the first click starts a shape, and later clicks either add polyline
        /// or cloud points or save a closed-form shape.
        /// </summary>
        private void InkCanvasOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DrawingMode == GeometryKind.Pencil)
            {
                // A clone keeps this stroke's colour and width off the shared default attributes.
                // Width is the markup thickness times ScaleX, so thickness 3 at scale 1.5 gives
                // 4.5 canvas pixels.
                var drawingAttributes = AnnotationsHelper.DefaultDrawingAttributes.Clone();
                drawingAttributes.Color = MarkupStrokeColor;
                var newWidth = GetScaledMarkupStrokeThickness();
                drawingAttributes.Width = newWidth;
                drawingAttributes.Height = newWidth;
                _inkCanvas.DefaultDrawingAttributes = drawingAttributes;
                // Remembers the press point so StrokesChanged can drop a stroke made without
                // moving.
                _movementCheckPoint1 = e.GetPosition(_inkCanvas);
                _inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                // Returns without setting Handled so the canvas goes on to collect the stroke.
                return;
            }

            if (_strokeStarted)
            {
                // Polyline and cloud clicks only add vertices; these marks are emitted later, when
                // a markup flag turns off or Ctrl is released.
                if (DrawingMode == GeometryKind.Polyline || DrawingMode == GeometryKind.TagCloud)
                {
                    _checkPoints.Add(e.GetPosition(_inkCanvas));
                }
                else
                {
                    // Line, rectangle, ellipse and triangle save on the second click, but only if
                    // it lies more than 0.01 canvas pixels from the first. A click in place leaves
                    // the shape open.
                    _movementCheckPoint2 = e.GetPosition(_inkCanvas);
                    if (GetDistanceBetweenPoints(_movementCheckPoint1, _movementCheckPoint2) > 0.01)
                    {
                        SaveStroke(e);
                    }
                }
            }
            else
            {
                // Switches off ink mode left over from pencil use, so that shape clicks draw no
                // ink.
                _inkCanvas.EditingMode = InkCanvasEditingMode.None;
                _movementCheckPoint1 = e.GetPosition(_inkCanvas);
                StartStroke(e);
            }
            // Marked handled so the canvas does not react to shape clicks.
            e.Handled = true;
        }

        /// <summary>
        /// Only a pressed-button event starts a shape; otherwise _strokeStarted stays false and the
        /// next click tries again.
        /// </summary>
        private void StartStroke(MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                _startPoint = e.GetPosition(_inkCanvas);
                _strokeStarted = true;
            }
        }

        /// <summary>
        /// Euclidean distance, or 0 when either point is missing, so a null check point counts as
        /// no movement. Example: (0, 0) and (3, 4) give 5.
        /// </summary>
        public static double GetDistanceBetweenPoints(Point? p, Point? q)
        {
            if (!p.HasValue || !q.HasValue) return 0;
            var a = p.Value.X - q.Value.X;
            var b = p.Value.Y - q.Value.Y;

            return Math.Sqrt(a*a + b*b);
        }

        /// <summary>
        /// Builds the final geometry for the current mode, raises PathAdded and resets shape state;
        /// _startPoint must already have been set by StartStroke.
        /// </summary>
        private void SaveStroke(MouseEventArgs e)
        {
            var endPoint = e.GetPosition(_inkCanvas);
            // Inverts the page scale, so ScaleX 2 gives 0.5 and geometry built in canvas pixels
            // comes out in page units.
            var correctionTransform = new ScaleTransform(1 / _scaleTransform.ScaleX, 1 / _scaleTransform.ScaleY);
            var pathGeometry = new PathGeometry();
            switch (DrawingMode)
            {
                case GeometryKind.Line:
                    pathGeometry = GetLineGeometryWithEndings(correctionTransform, endPoint);
                    break;
                case GeometryKind.TagCloud:
                    pathGeometry = GetCloudGeometry(correctionTransform);
                    // Cloud and polyline vertices are consumed here, so the next mark starts with
                    // an empty list.
                    _checkPoints.Clear();
                    break;
                case GeometryKind.Ellipse:
                    pathGeometry = GetEllipseGeometry(correctionTransform, endPoint);
                    break;
                case GeometryKind.Rectangle:
                    pathGeometry = GetRectangleGeometry(correctionTransform, endPoint);
                    break;
                case GeometryKind.Triangle:
                    pathGeometry = GetTriangleGeometry(correctionTransform, endPoint);
                    break;
                case GeometryKind.Polyline:
                    pathGeometry = GetPolylineGeometry(correctionTransform);
                    _checkPoints.Clear();
                    break;
            }

            // The saved path uses the unscaled thickness because its geometry is already in page
            // units, unlike the previews, which use the scaled thickness.
            var resultPath = new Path { Data = pathGeometry, Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = MarkupStrokeThickness };
            PathAdded?.Invoke(this, new AddedPathEventArgs(_documentPageView, resultPath, DrawingMode));

            // Removes the preview and releases the capture taken by the Draw methods.
            _inkCanvas.Children.Clear();
            Mouse.Capture(null);

            // Clears the shape state so the next click starts a new shape.
            _strokeStarted = false;
            _movementCheckPoint1 = null;
            _movementCheckPoint2 = null;
        }

        /// <summary>
        /// Combines the straight segment with an ending at each end: the right ending from the
        /// start-to-end direction and the left from end-to-start. Each part gets the correction
        /// transform before the group is flattened, so the result is one polyline-only PathGeometry
        /// in page units.
        /// </summary>
        public PathGeometry GetLineGeometryWithEndings(ScaleTransform correctionTransform, Point endPoint)
        {
            var right = LineEnding.GetRightLineEnding(LineEndings, _startPoint.X, _startPoint.Y, endPoint.X, endPoint.Y, _scaleTransform).GetFlattenedPathGeometry();
            right.Transform = correctionTransform;

            var left = LineEnding.GetLeftLineEnding(LineEndings, endPoint.X, endPoint.Y, _startPoint.X, _startPoint.Y, _scaleTransform).GetFlattenedPathGeometry();
            left.Transform = correctionTransform;

            var straight = new LineGeometry(_startPoint, endPoint);
            straight.Transform = correctionTransform;

            var composite = new GeometryGroup { Children = { straight, right, left } };

            return composite.GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Arc-based outline from _startPoint through each check point in turn, corrected to page
        /// units and flattened.
        /// </summary>
        public PathGeometry GetTagCloudGeometry(ScaleTransform correctionTransform)
        {
            var pathFigure = new PathFigure() { StartPoint = new Point(_startPoint.X, _startPoint.Y) };
            AddArcSegments(pathFigure, _checkPoints);
            var pathGeometry = new PathGeometry(new[] { pathFigure }) { Transform = correctionTransform };
            return pathGeometry.GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Rect accepts the two corners in any order, so placing the second click up or left of the
        /// first still gives a positive-size box.
        /// </summary>
        public PathGeometry GetRectangleGeometry(ScaleTransform correctionTransform, Point endPoint)
        {
            var rectGeometry = new RectangleGeometry(new Rect(_startPoint, endPoint));
            rectGeometry.Transform = correctionTransform;
            return rectGeometry.GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Ellipse inscribed in the box spanned by the two clicks.
        /// </summary>
        public PathGeometry GetEllipseGeometry(ScaleTransform correctionTransform, Point endPoint)
        {
            var ellipseGeometry = new EllipseGeometry(new Rect(_startPoint, endPoint));
            ellipseGeometry.Transform = correctionTransform;
            return ellipseGeometry.GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Isosceles triangle inside the box spanned by the two clicks, with its apex at the middle
        /// of the top edge and its base on the bottom edge, whichever click is higher. Example:
        /// start (0, 0) and end (100, 60) give (0, 60), (50, 0), (100, 60), and start (0, 60) with
        /// end (100, 0) gives the same three points.
        /// </summary>
        public PathGeometry GetTriangleGeometry(ScaleTransform correctionTransform, Point endPoint)
        {
            Point point1, point2, point3;
            if (_startPoint.Y < endPoint.Y)
            {
                point1 = new Point(_startPoint.X, endPoint.Y);
                point2 = new Point(_startPoint.X + (endPoint.X - _startPoint.X) / 2, _startPoint.Y);
                point3 = new Point(endPoint.X, endPoint.Y);
            }
            else
            {
                point1 = new Point(_startPoint.X, _startPoint.Y);
                point2 = new Point(_startPoint.X + (endPoint.X - _startPoint.X) / 2, endPoint.Y);
                point3 = new Point(endPoint.X, _startPoint.Y);
            }
            var pathFigure = new PathFigure { StartPoint = point1, IsClosed = true };

            var line1 = new LineSegment { Point = point2 };
            var line2 = new LineSegment { Point = point3 };
            pathFigure.Segments.Add(line1);
            pathFigure.Segments.Add(line2);
            var pathGeometry = new PathGeometry(new[] { pathFigure }) { Transform = correctionTransform };
            return pathGeometry.GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Open polyline from _startPoint through the check points. It needs at least one check
        /// point, since Last fails on an empty list. A final click exactly on _startPoint is
        /// dropped as a duplicate, and the figure is left unclosed either way.
        /// </summary>
        public PathGeometry GetPolylineGeometry(ScaleTransform correctionTransform)
        {
            var pathFigure = new PathFigure();

            pathFigure.StartPoint = _startPoint;
            var segmentCollection = pathFigure.Segments;
            if (!_startPoint.Equals(_checkPoints.Last()))
            {
                segmentCollection.Add(new PolyLineSegment(_checkPoints, true));
            }
            else
            {
                segmentCollection.Add(new PolyLineSegment(_checkPoints.Take(_checkPoints.Count - 1),
                    true));
            }

            var pathGeometry = new PathGeometry(new[] { pathFigure }) { Transform = correctionTransform };
            return pathGeometry.GetFlattenedPathGeometry();
        }

        public PathGeometry GetCloudGeometry(ScaleTransform correctionTransform)
        {
            var points = new List<Point> { _startPoint };
            points.AddRange(_checkPoints);
            // The saved cloud passes 1 here and then applies the correction transform, while the
            // preview passes the current ScaleX.
            var resultPath = CloudPathGeometryCreator.CreateGeometry(points, 1, false);
            resultPath.Transform = correctionTransform;
            return resultPath.GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Turns every ink stroke into polyline figures. Each stroke is clipped to the canvas area,
        /// which OnRender sizes to the page, and each clipped piece becomes one figure; all figures
        /// share one geometry, so a series of strokes drawn with Ctrl held is emitted as a single
        /// path.
        /// </summary>
        public PathGeometry GetInkGeometry(ScaleTransform correctionTransform)
        {
            var resultFigure = new PathGeometry { Transform = correctionTransform };
            var clipArea = new Rect(0, 0, _inkCanvas.Width, _inkCanvas.Height);
            foreach (var stroke in _inkCanvas.Strokes)
            {
                var clipResult = stroke.GetClipResult(clipArea);
                foreach (var clippedStroke in clipResult)
                {
                    var figure = ExtractCorrectPathFromStroke(clippedStroke);
                    resultFigure.Figures.Add(figure);
                }
            }

            return resultFigure.GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Keeps the custom cursor, records the pointer for the movement check and, in shape modes,
        /// redraws the preview.
        /// </summary>
        private void InkCanvasOnMouseMove(object sender, MouseEventArgs e)
        {
            // While the right button is held, nothing is updated, neither cursor nor check point.
            if (e.RightButton == MouseButtonState.Pressed) return;
            _inkCanvas.Cursor = _redPencilCursor;
            // Stored in pencil mode too, where StrokesChanged compares it with the press point.
            _movementCheckPoint2 = e.GetPosition(_inkCanvas);
            if (DrawingMode == GeometryKind.Pencil)
            {
                _inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                return;
            }

            // Previews only after the first click and while the left button is up, so the shape
            // follows the pointer between clicks rather than during a drag.
            if (_strokeStarted && e.LeftButton != MouseButtonState.Pressed)
            {
                var currentPosition = e.GetPosition(_inkCanvas);

                switch (DrawingMode)
                {
                    case GeometryKind.Pencil:
                        return;
                    case GeometryKind.Line:
                        DrawLine(currentPosition);
                        break;
                    case GeometryKind.TagCloud:
                        DrawCloud(currentPosition);
                        break;
                    case GeometryKind.Rectangle:
                        DrawRectangle(currentPosition);
                        break;
                    case GeometryKind.Ellipse:
                        DrawEllipse(currentPosition);
                        break;
                    case GeometryKind.Triangle:
                        DrawTriangle(currentPosition);
                        break;
                    case GeometryKind.Polyline:
                        DrawPolyLine(currentPosition);
                        break;
                }
            }
        }

        /// <summary>
        /// Preview counterpart of GetLineGeometryWithEndings, drawn in canvas pixels with the
        /// scaled thickness and no correction transform.
        /// </summary>
        private void DrawLine(Point currentPosition)
        {
            var correctedThickness = GetScaledMarkupStrokeThickness();
            var line = new System.Windows.Shapes.Line
            {
                Stroke = new SolidColorBrush(MarkupStrokeColor),
                StrokeThickness = correctedThickness,
                X1 = _startPoint.X,
                Y1 = _startPoint.Y,
                X2 = currentPosition.X,
                Y2 = currentPosition.Y,
            };

            var right = LineEnding.GetRightLineEnding(LineEndings, _startPoint.X, _startPoint.Y, currentPosition.X, currentPosition.Y, _scaleTransform);
            var left = LineEnding.GetLeftLineEnding(LineEndings, currentPosition.X, currentPosition.Y, _startPoint.X, _startPoint.Y, _scaleTransform);

            var rightPath = new Path { Data = right.GetFlattenedPathGeometry(), Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = correctedThickness };
            var leftPath = new Path { Data = left.GetFlattenedPathGeometry(), Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = correctedThickness };
            // Each preview replaces the previous one, and the capture keeps moves outside the
            // canvas updating it until SaveStroke or OnInkMakrupComplete releases the mouse.
            _inkCanvas.Children.Clear();
            _inkCanvas.Children.Add(leftPath);
            _inkCanvas.Children.Add(line);
            _inkCanvas.Children.Add(rightPath);
            Mouse.Capture(_inkCanvas);
        }

        /// <summary>
        /// Traces a cloud from mouse moves alone. The first call seeds the list with _startPoint,
        /// and later calls add the mouse position once it is more than MAX_LENGTH_OF_CHORD_ARC from
        /// the last point. The cloud is saved as soon as there are several points and the newest
        /// arc end is back within that distance of the start.
        /// </summary>
        private void DrawTagCloud(MouseEventArgs e, Point currentPosition)
        {
            
            var lastCurPoint = _checkPoints.LastOrDefault();
            Point? arcPoint;
            // An empty list yields default(Point), the origin, which is read here as no points
            // yet.
            if (lastCurPoint == default(Point))
            {
                arcPoint = _startPoint;
                _checkPoints.Add(_startPoint);
            }
            else
            {
                if (GetDistanceBetweenPoints(lastCurPoint, currentPosition) > MAX_LENGTH_OF_CHORD_ARC)
                {
                    arcPoint = currentPosition;
                    _checkPoints.Add(currentPosition);
                }
                else
                {
                    arcPoint = lastCurPoint;
                }
                
            }
            
            var tempPath = new PathFigure() { StartPoint = new Point(_startPoint.X, _startPoint.Y) };
            if (_checkPoints.Count > 1) AddArcSegments(tempPath, _checkPoints);
            // Closing appends _startPoint so the last arc returns to the beginning, then saves and
            // consumes the event. Example: with start (100, 100), a move to (110, 105) that lies
            // more than 30 from the last point is added and, being about 11.2 from the start,
            // closes the cloud.
            if (_checkPoints.Count > 1 && GetDistanceBetweenPoints(arcPoint, _startPoint) < MAX_LENGTH_OF_CHORD_ARC)
            {
                _checkPoints.Add(_startPoint);
                _movementCheckPoint2 = e.GetPosition(_inkCanvas);
                SaveStroke(e);
                e.Handled = true;
                return;
            }
            
            // The trailing arc runs to the newest point, or to the last stored point when the
            // mouse has not moved far enough.
            var arc = new ArcSegment
            {
                Point = arcPoint.Value,
                Size = new Size(MAX_SIZE_OF_ARC, MAX_SIZE_OF_ARC),
                SweepDirection = SweepDirection.Clockwise
            };
            tempPath.Segments.Add(arc);
            var resultPath = new PathGeometry(new[] {tempPath});
            var resultFigure = new Path { Data = resultPath, Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = GetScaledMarkupStrokeThickness() };
            _inkCanvas.Children.Clear();
            _inkCanvas.Children.Add(resultFigure);
            Mouse.Capture(_inkCanvas);
        }

        private void DrawRectangle(Point currentPosition)
        {
            var rectGeometry = new RectangleGeometry(new Rect(_startPoint, currentPosition));
            var rectFigure = new Path { Data = rectGeometry, Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = GetScaledMarkupStrokeThickness() };
            _inkCanvas.Children.Clear();
            _inkCanvas.Children.Add(rectFigure);
            Mouse.Capture(_inkCanvas);
        }

        private void DrawEllipse(Point currentPosition)
        {
            var ellipseGeometry = new EllipseGeometry(new Rect(_startPoint, currentPosition));
            var ellipseFigure = new Path { Data = ellipseGeometry, Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = GetScaledMarkupStrokeThickness() };
            _inkCanvas.Children.Clear();
            _inkCanvas.Children.Add(ellipseFigure);
            Mouse.Capture(_inkCanvas);
        }

        private void DrawTriangle(Point currentPosition)
        {
            Point point1, point2, point3;
            if (_startPoint.Y < currentPosition.Y)
            {
                point1 = new Point(_startPoint.X, currentPosition.Y);
                point2 = new Point(_startPoint.X + (currentPosition.X - _startPoint.X) / 2, _startPoint.Y);
                point3 = new Point(currentPosition.X, currentPosition.Y);
            }
            else
            {
                point1 = new Point(_startPoint.X, _startPoint.Y);
                point2 = new Point(_startPoint.X + (currentPosition.X - _startPoint.X)/2, currentPosition.Y);
                point3 = new Point(currentPosition.X, _startPoint.Y);
            }
            var pathFigure = new PathFigure { StartPoint = point1, IsClosed = true };

            var line1 = new LineSegment { Point = point2 };
            var line2 = new LineSegment { Point = point3 };
            pathFigure.Segments.Add(line1);
            pathFigure.Segments.Add(line2);
            var pathGeometry = new PathGeometry(new[] { pathFigure});
            var triangle = new Path { Data = pathGeometry, Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = GetScaledMarkupStrokeThickness() };
            _inkCanvas.Children.Clear();
            _inkCanvas.Children.Add(triangle);
            Mouse.Capture(_inkCanvas);
        }

        /// <summary>
        /// Appending the mouse position yields a new sequence, so the rubber-band segment leaves
        /// _checkPoints unchanged.
        /// </summary>
        private void DrawPolyLine(Point currentPosition)
        {
            var lineGeometry = new PathGeometry();
            var pathFigure = new PathFigure { StartPoint = _startPoint };
            pathFigure.Segments.Add(new PolyLineSegment(_checkPoints.Append(currentPosition), true));
            lineGeometry.Figures.Add(pathFigure);
            var line = new Path { Data = lineGeometry, Stroke = new SolidColorBrush(MarkupStrokeColor), StrokeThickness = GetScaledMarkupStrokeThickness() };
            _inkCanvas.Children.Clear();
            _inkCanvas.Children.Add(line);
            Mouse.Capture(_inkCanvas);
        }

        /// <summary>
        /// Preview of the cloud through every placed point plus the current mouse position.
        /// </summary>
        private void DrawCloud(Point currentPosition)
        {
            var points = new List<Point> { _startPoint };
            points.AddRange(_checkPoints.Append(currentPosition));

            var pathGeometry = CloudPathGeometryCreator.CreateGeometry(points, _scaleTransform.ScaleX, false);
            var resultPath = new Path
            {
                Data = pathGeometry,
                Stroke = new SolidColorBrush(MarkupStrokeColor),
                StrokeThickness = GetScaledMarkupStrokeThickness()
            };

            _inkCanvas.Children.Clear();
            _inkCanvas.Children.Add(resultPath);
            Mouse.Capture(_inkCanvas);
        }

        /// <summary>
        /// Converts the page-unit thickness to canvas pixels with ScaleX alone; ScaleY is not
        /// consulted.
        /// </summary>
        private double GetScaledMarkupStrokeThickness()
        {
            return MarkupStrokeThickness * _scaleTransform.ScaleX ;
        }

        /// <summary>
        /// Each point becomes a clockwise arc from the previous segment end. When two points are
        /// more than twice MAX_SIZE_OF_ARC apart, WPF enlarges the arc radius so the arc still
        /// reaches the point.
        /// </summary>
        private void AddArcSegments(PathFigure resultFigure, IReadOnlyList<Point> checkPoints)
        {
            foreach (var p in checkPoints)
            {
                var arc = new ArcSegment
                {
                    Point = p,
                    Size = new Size(MAX_SIZE_OF_ARC, MAX_SIZE_OF_ARC),
                    SweepDirection = SweepDirection.Clockwise
                };
                resultFigure.Segments.Add(arc);
            }
        }

        /// <summary>
        /// The three markup flags share IsRedPencilModeChanged, so switching any of them off
        /// flushes pending markup; they also feed the canvas hit-test binding.
        /// </summary>
        public static readonly DependencyProperty IsEditingEnabledProperty =
            DependencyProperty.Register(nameof(IsEditingEnabled), typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsRedPencilModeChanged));

        public bool IsEditingEnabled
        {
            get { return (bool)GetValue(IsEditingEnabledProperty); }
            set { SetValue(IsEditingEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsRedPencilLineEnabledProperty =
            DependencyProperty.Register(nameof(IsRedPencilLineEnabled), typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsRedPencilModeChanged));

        public bool IsRedPencilLineEnabled
        {
            get { return (bool)GetValue(IsRedPencilLineEnabledProperty); }
            set { SetValue(IsRedPencilLineEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsRedFigureEnabledProperty =
            DependencyProperty.Register(nameof(IsRedFigureEnabled), typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsRedPencilModeChanged));

        public bool IsRedFigureEnabled
        {
            get { return (bool)GetValue(IsRedFigureEnabledProperty); }
            set { SetValue(IsRedFigureEnabledProperty, value); }
        }
        /// <summary>
        /// Acts only on a real change to false; switching a flag on changes nothing here, only the
        /// hit-test binding reacts.
        /// </summary>
        private static void IsRedPencilModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null || e.OldValue.Equals(e.NewValue))
                return;
            var pageAdorner = d as PageAdorner;
            if (pageAdorner == null) return;
            if (!(bool)e.NewValue)
                pageAdorner.OnInkMakrupComplete(pageAdorner);

        }

        /// <summary>
        /// Emits pending pencil ink, polyline or cloud, then resets shape and ink state and
        /// releases mouse capture. It is reached from a flag turning off, from StrokesChanged and
        /// from a Ctrl release.
        /// </summary>
        private void OnInkMakrupComplete(PageAdorner pageAdorner)
        {
            pageAdorner.InvokePathAdded(pageAdorner);
            pageAdorner._strokeStarted = false;
            // Clearing Strokes also drops ink kept while Ctrl was held, so a later completion
            // cannot emit it again.
            pageAdorner._checkPoints?.Clear();

            if (pageAdorner._inkCanvas != null)
            {
                pageAdorner._inkCanvas.Children.Clear();
                pageAdorner._inkCanvas.Strokes.Clear();
            }

            Mouse.Capture(null);
        }

        /// <summary>
        /// Produces geometry only for pencil with strokes present, and for polyline or cloud with a
        /// started shape and check points. Every other case emits nothing here, including shapes
        /// that save on their own second click.
        /// </summary>
        private void InvokePathAdded(PageAdorner pageAdorner)
        {
            if (pageAdorner._scaleTransform != null)
            {
                var correctionTransform = new ScaleTransform(1 / pageAdorner._scaleTransform.ScaleX, 1 / pageAdorner._scaleTransform.ScaleY);
                PathGeometry geometry = null;
                switch (pageAdorner.DrawingMode)
                {
                    case GeometryKind.Pencil:
                        if (pageAdorner._inkCanvas?.Strokes.Count > 0)
                            geometry = pageAdorner.GetInkGeometry(correctionTransform);
                        break;
                    case GeometryKind.TagCloud:
                        // A cloud or polyline with no clicks after the first has an empty
                        // _checkPoints; the count check keeps the geometry builders from reading
                        // its last element.
                        if (pageAdorner._checkPoints?.Count != 0 && pageAdorner._strokeStarted)
                            geometry = pageAdorner.GetCloudGeometry(correctionTransform);
                        break;
                    case GeometryKind.Polyline:
                        if (pageAdorner._checkPoints?.Count != 0 && pageAdorner._strokeStarted)
                            geometry = pageAdorner.GetPolylineGeometry(correctionTransform);
                        break;
                }

                if (geometry == null || pageAdorner._documentPageView == null)
                    return;

                var resultFigure = new Path {Data = geometry, Stroke = new SolidColorBrush(pageAdorner.MarkupStrokeColor), StrokeThickness = MarkupStrokeThickness};
                pageAdorner.PathAdded?.Invoke(pageAdorner, new AddedPathEventArgs(pageAdorner._documentPageView, resultFigure, pageAdorner.DrawingMode));
            }
        }
        /// <summary>
        /// The text-note, sticky-note and calculation flags affect only the page cursor and the
        /// page view's automation status.
        /// </summary>
        public static readonly DependencyProperty IsTextNoteModeEnabledProperty =
            DependencyProperty.Register(nameof(IsTextNoteModeEnabled), typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsTextNoteModeEnabledChaged));

        public bool IsTextNoteModeEnabled
        {
            get => (bool) GetValue(IsTextNoteModeEnabledProperty);
            set => SetValue(IsTextNoteModeEnabledProperty, value);
        }
        
        public static readonly DependencyProperty IsTextStickyNoteModeEnabledProperty =
            DependencyProperty.Register(nameof(IsTextStickyNoteModeEnabled), typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsTextStickyNoteModeEnabledChanged));

        public bool IsTextStickyNoteModeEnabled
        {
            get => (bool) GetValue(IsTextStickyNoteModeEnabledProperty);
            set => SetValue(IsTextStickyNoteModeEnabledProperty, value);
        }
        
        public static readonly DependencyProperty IsAreaCalculationModeEnabledProperty =
            DependencyProperty.Register("IsAreaCalculationEnabled", typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsAreaCalculationEnabledChanged));

        public bool IsAreaCalculationModeEnabled
        {
            get => (bool) GetValue(IsAreaCalculationModeEnabledProperty);
            set => SetValue(IsAreaCalculationModeEnabledProperty, value);
        }
        
        public static readonly DependencyProperty IsLengthCalculationModeEnabledProperty =
            DependencyProperty.Register(nameof(IsLengthCalculationModeEnabled), typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsLengthCalculationModeEnabledChanged));

        public bool IsLengthCalculationModeEnabled
        {
            get => (bool) GetValue(IsLengthCalculationModeEnabledProperty);
            set => SetValue(IsLengthCalculationModeEnabledProperty, value);
        }
        
        public static readonly DependencyProperty IsChainCalculationModeEnabledProperty =
            DependencyProperty.Register(nameof(IsChainCalculationModeEnabled), typeof(bool), typeof(PageAdorner),
                new UIPropertyMetadata(false, IsLengthCalculationModeEnabledChanged));

        public bool IsChainCalculationModeEnabled
        {
            get => (bool) GetValue(IsChainCalculationModeEnabledProperty);
            set => SetValue(IsChainCalculationModeEnabledProperty, value);
        }
        
        /// <summary>
        /// Each of these handlers ignores non-changes, then passes the mode's embedded cursor when
        /// the flag turns on, or null to drop it when it turns off.
        /// </summary>
        private static void IsTextNoteModeEnabledChaged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null || e.OldValue.Equals(e.NewValue))
                return;
            UpdatePageCursor(sender as PageAdorner, (bool)e.NewValue ? "Welletec.Pilot.XpsRender.Resources.notesPoint.cur" : null);
        }
        
        private static void IsTextStickyNoteModeEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null || e.OldValue.Equals(e.NewValue))
                return;
            UpdatePageCursor(sender as PageAdorner, (bool)e.NewValue ? "Welletec.Pilot.XpsRender.Resources.notesText.cur" : null);
        }
        
        private static void IsAreaCalculationEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null || e.OldValue.Equals(e.NewValue))
                return;
            UpdatePageCursor(sender as PageAdorner, (bool)e.NewValue ? "Welletec.Pilot.XpsRender.Resources.calcArea.cur" : null);
        }
        
        private static void IsLengthCalculationModeEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null || e.OldValue.Equals(e.NewValue))
                return;
            UpdatePageCursor(sender as PageAdorner, (bool)e.NewValue ? "Welletec.Pilot.XpsRender.Resources.calcLength.cur" : null);
        }

        /// <summary>
        /// Either step is skipped when the adorner, its PageCursor or its page view is missing. The
        /// status reads "Cursor:" followed by the resource name, or is empty.
        /// </summary>
        private static void UpdatePageCursor(PageAdorner pageAdorner, string newCursorName)
        {
            pageAdorner?.PageCursor?.UpdateCursor(newCursorName);
            pageAdorner?._documentPageView?.SetValue(AutomationProperties.ItemStatusProperty, newCursorName != null ? $"Cursor:{newCursorName}": "");
        }

        /// <summary>
        /// Handles ink after the canvas adds or removes a stroke. With no PathAdded subscribers the
        /// check points are set to the origin and the strokes stay. Otherwise, strokes added by a
        /// press that moved less than 0.01 pixels, or with either check point missing, are removed
        /// as clicks; then, unless Ctrl is down, everything is emitted and cleared.
        /// </summary>
        private void StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            var newStrokes = e.Added;
            if (PathAdded == null)
            {
                _movementCheckPoint1 = new Point();
                _movementCheckPoint2 = new Point();
                return;
            }

            if (GetDistanceBetweenPoints(_movementCheckPoint1, _movementCheckPoint2) < 0.01)
            {
                foreach (var newStroke in newStrokes)
                {
                    _inkCanvas.Strokes.Remove(newStroke);
                }
            }
            _movementCheckPoint1 = null;
            _movementCheckPoint2 = null;

            // Holding Ctrl keeps strokes on the canvas so that several form one mark;
            // InkCanvasOnKeyUp emits them when Ctrl is released.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) return;
            OnInkMakrupComplete(this);
        }

        /// <summary>
        /// Releasing Ctrl ends a multi-stroke pencil mark, and it also flushes a pending polyline
        /// or cloud if one is in progress.
        /// </summary>
        private void InkCanvasOnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                OnInkMakrupComplete(this);
            }
        }

        /// <summary>
        /// Flattens a stroke into one open figure through its Bezier stylus points; points A, B, C
        /// become start A with a polyline to B and C. The stroke's width is not carried over.
        /// </summary>
        private PathFigure ExtractCorrectPathFromStroke(Stroke stroke)
        {
            var nodes = stroke.GetBezierStylusPoints().Select(stylusPoint => stylusPoint.ToPoint()).ToList();
            return new PathFigure
            {
                StartPoint = nodes.First(),
                Segments = { new PolyLineSegment(nodes.Skip(1), true) }
            };
        }

        /// <summary>
        /// Refreshes the scale from the page size and moves pending points by the width ratio.
        /// Example: growing from 800 to 1000 pixels gives coef 0.8, so a start point at (80, 40)
        /// moves to (100, 50).
        /// </summary>
        private void AdornerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // _documentPageView is always set when this handler runs, because both are set only on
            // the full constructor path.
            if (_documentPageView.DocumentPaginator == null)
                return;
            var pageSize = _documentPageView.DocumentPaginator.GetPage(_documentPageView.PageNumber).Size;
            AdornerHelper.UpdateScaleTransform(e, pageSize, _scaleTransform);
            var coef = e.PreviousSize.Width / e.NewSize.Width;
            _startPoint = new Point(_startPoint.X / coef, _startPoint.Y / coef);
            for (int i = 0; i < _checkPoints.Count; i++)
            {
                _checkPoints[i] = new Point(_checkPoints[i].X / coef, _checkPoints[i].Y / coef);
            }
        }

        /// <summary>
        /// Places the canvas at the adorned element's own origin, (0, 0), at the canvas's desired
        /// size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_inkCanvas == null)
                return finalSize;
            Point p;
            p = new Point();
            p = AdornedElement.TranslatePoint(p, AdornedElement);
            _inkCanvas.Arrange(new Rect(p, _inkCanvas.DesiredSize));
            return finalSize;
        }

        /// <summary>
        /// Draws nothing; it only matches the canvas size to the page's rendered size, which
        /// GetInkGeometry uses as its clip rectangle.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_inkCanvas == null)
                return;
            _inkCanvas.Width = AdornedElement.RenderSize.Width;
            _inkCanvas.Height = AdornedElement.RenderSize.Height;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return _inkCanvas;
            return base.GetVisualChild(index);
        }

        /// <summary>
        /// One visual child, the ink canvas, or none when construction returned early.
        /// </summary>
        protected override int VisualChildrenCount => _inkCanvas == null ? 0 : 1;

        /// <summary>
        /// Colour for previews, saved paths and ink strokes.
        /// </summary>
        public static readonly DependencyProperty MarkupStrokeColorProperty = DependencyProperty.Register(
            nameof(MarkupStrokeColor), typeof(Color), typeof(PageAdorner), new PropertyMetadata(default(Color)));

        public Color MarkupStrokeColor
        {
            get { return (Color)GetValue(MarkupStrokeColorProperty); }
            // The setter also updates the shared default drawing attributes. Bindings and direct
            // SetValue calls bypass the CLR setter, so only assignments made through this property
            // reach them.
            set
            {
                SetValue(MarkupStrokeColorProperty, value);
                AnnotationsHelper.DefaultDrawingAttributes.Color = value;
            }
        }

        /// <summary>
        /// Thickness in page units; previews and ink multiply it by ScaleX.
        /// </summary>
        public static readonly DependencyProperty MarkupStrokeThicknessProperty = DependencyProperty.Register(
            nameof(MarkupStrokeThickness), typeof(int), typeof(PageAdorner), new PropertyMetadata(0));

        public int MarkupStrokeThickness
        {
            get => (int)GetValue(MarkupStrokeThicknessProperty);
            set
            {
                SetValue(MarkupStrokeThicknessProperty, value);
                AnnotationsHelper.DefaultDrawingAttributes.Width = value;
            }
        }

        /// <summary>
        /// Chooses the end decorations for line marks and is passed to LineEnding for both preview
        /// and save.
        /// </summary>
        public static DependencyProperty LineEndingsProperty = DependencyProperty.Register(nameof(LineEndings), typeof(LineEndingType), typeof(PageAdorner));
        public LineEndingType LineEndings
        {
            get { return (LineEndingType)GetValue(LineEndingsProperty); }
            set { SetValue(LineEndingsProperty, value); }
        }

        /// <summary>
        /// Selects which mark mouse input builds. It is read at every click and move, so changing
        /// it mid-shape changes how the pending points are finished.
        /// </summary>
        public static DependencyProperty DrawingModeProperty = DependencyProperty.Register(nameof(DrawingMode), typeof(GeometryKind), typeof(PageAdorner));
        public GeometryKind DrawingMode
        {
            get { return (GeometryKind)GetValue(DrawingModeProperty); }
            set { SetValue(DrawingModeProperty, value); }
        }

        /// <summary>
        /// Raised for each finished mark with the page view, the Path in page units and the drawing
        /// mode; StrokesChanged also checks it for subscribers before filtering ink.
        /// </summary>
        public event EventHandler<AddedPathEventArgs> PathAdded;
        internal PageCursor PageCursor { get; }

        /// <summary>
        /// Detaches each handler the constructor attached and drops the hit-test binding; the
        /// canvas stays a visual child and keeps its strokes.
        /// </summary>
        public void Clear()
        {
            if (_inkCanvas == null)
                return;

            BindingOperations.ClearBinding(_inkCanvas, IsHitTestVisibleProperty);
            _inkCanvas.Strokes.StrokesChanged -= StrokesChanged;
            _inkCanvas.MouseMove -= InkCanvasOnMouseMove;
            _inkCanvas.PreviewMouseLeftButtonDown -= InkCanvasOnMouseDown;
            _inkCanvas.KeyUp -= InkCanvasOnKeyUp;
            SizeChanged -= AdornerSizeChanged;
        }
    }
}
