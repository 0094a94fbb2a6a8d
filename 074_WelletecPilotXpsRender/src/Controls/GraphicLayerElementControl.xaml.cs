/*
 * Hosts one graphic-layer element on a page so it can be shown rotated, dragged to a new place and
 * resized from its corner thumbs. On load it measures the content, records the width-to-height
 * ratio and turns the element's alignment-relative offsets into an absolute top-left Position. The
 * bound frames are then recomputed from Position, Scale and the fixed rotation angle. Drag deltas
 * update Position and Scale live. Each drag completion converts the result back into offsets,
 * rebuilds the element and raises GraphicLayerElementChanged when offsets or scale differ.
 * IsReadOnly becomes true once such a change or a delete request has been raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Controls
{
    /// <summary>
    ///     Interaction logic for GraphicLayerElementControl.xaml
    /// </summary>
    public partial class GraphicLayerElementControl : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Attached to each resize thumb. Its X and Y multiply the drag changes in
        /// OnResizeDragDelta, so a thumb on the opposite edge can turn a leftward drag into growth.
        /// The default (0,0) makes every drag of that thumb produce no size change.
        /// </summary>
        public static readonly DependencyProperty ResizeDirectionProperty =
            DependencyProperty.RegisterAttached("ResizeDirection", typeof (Point), typeof (GraphicLayerElementControl),
                new PropertyMetadata(new Point()));

        /// <summary>
        /// GetResizeFrameRect shifts the thumb frame up and left by half this value, 4.5 for 9, so
        /// the thumbs sit centred on the corners. It is static, so a change affects every instance.
        /// </summary>
        public static double ResizeThumbSize = 9;

        /// <summary>
        /// Minimum scaled width and height that ValidateNewBoundaries accepts during a resize.
        /// </summary>
        private const double MIN_WIDTH = 5;
        private const double MIN_HEIGHT = 5;

        /// <summary>
        /// Fixed at construction. When false, IsReadOnly reports true whatever its setter was
        /// given.
        /// </summary>
        private readonly bool _canUserEdit;

        /// <summary>
        /// Page size used to clamp Position, to measure the template border and to convert
        /// alignment offsets into page coordinates.
        /// </summary>
        private readonly Size _pageSize;

        /// <summary>
        /// Captured once from the element in the constructor and used for every rotation in this
        /// control.
        /// </summary>
        private readonly double _rotationAngle;

        /// <summary>
        /// The last committed element. Its offsets, alignment and scale drive
        /// RestoreGraphicLayerCornerLink, and it is replaced only when a save finds a real change.
        /// </summary>
        private Welletec.Pilot.XpsRender.GraphicLayer.GraphicLayerElement _graphicElement;
        private bool _isReadOnly;

        /// <summary>
        /// Unscaled bounds at resize start: Position plus the content's render size. Reset to
        /// Rect.Empty when the drag completes.
        /// </summary>
        private Rect _noScaleBoundaries;

        /// <summary>
        /// Same origin as _noScaleBoundaries but with the size multiplied by Scale. It is the base
        /// that each resize delta is added to.
        /// </summary>
        private Rect _resizeOperationOriginalBoundaries;

        /// <summary>
        /// Width divided by height of the rendered content, taken on load; for example, 200x100
        /// gives 2. Resizing keeps this aspect ratio by deriving one axis from the other.
        /// </summary>
        private double _widthToHeightRatio;

        /// <summary>
        /// Scale starts from the element's stored scale. Position keeps its default until
        /// UserControlLoaded computes it from the element's offsets.
        /// </summary>
        public GraphicLayerElementControl(Size pageSize, GraphicLayerElement graphicElement, bool canUserEdit,
            IPreviewModel previewModel)
        {
            _pageSize = pageSize;
            _canUserEdit = canUserEdit;
            PreviewModel = previewModel;
            _graphicElement = graphicElement;

            InitializeComponent();

            _rotationAngle = graphicElement.Angle;
            Scale = graphicElement.Scale;
        }

        /// <summary>
        /// The content element, assigned on load from the graphic element's content. While it is
        /// null, no frames are computed.
        /// </summary>
        public static readonly DependencyProperty FrameworkElementProperty =
            DependencyProperty.Register("FrameworkElement", typeof (FrameworkElement), typeof (GraphicLayerElementControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Top-left of the unrotated, scaled element in page coordinates. Every assignment first
        /// passes through CoercePosition.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position",
            typeof (Point), typeof (GraphicLayerElementControl), new PropertyMetadata(new Point(),
                null, CoercePosition));

        /// <summary>
        /// Horizontal and vertical factors applied to the unscaled render size of the content.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof (Point),
            typeof (GraphicLayerElementControl), new PropertyMetadata(new Point()));

        /// <summary>
        /// Axis-aligned bounding box of the rotated, scaled element, recomputed by
        /// InvalidateDisplayResizeFrame.
        /// </summary>
        public static readonly DependencyProperty ContentFrameProperty =
            DependencyProperty.Register("ContentFrame", typeof (Rect), typeof (GraphicLayerElementControl),
                new PropertyMetadata(new Rect()));

        /// <summary>
        /// Refreshed only on load and when a drag is saved, so it stays put while a drag is in
        /// progress.
        /// </summary>
        public static readonly DependencyProperty EditResizeThumbsFrameProperty =
            DependencyProperty.Register("EditResizeThumbsFrame", typeof (Rect), typeof (GraphicLayerElementControl),
                new PropertyMetadata(new Rect()));

        /// <summary>
        /// Refreshed on every move and resize delta, so it follows the element during a drag.
        /// </summary>
        public static readonly DependencyProperty DisplayResizeThumbsFrameProperty =
            DependencyProperty.Register("DisplayResizeThumbsFrame", typeof (Rect),
                typeof (GraphicLayerElementControl), new PropertyMetadata(new Rect()));

        public static void SetResizeDirection(DependencyObject element, Point value)
        {
            element.SetValue(ResizeDirectionProperty, value);
        }

        public static Point GetResizeDirection(DependencyObject element)
        {
            return (Point) element.GetValue(ResizeDirectionProperty);
        }

        public FrameworkElement FrameworkElement
        {
            get { return (FrameworkElement) GetValue(FrameworkElementProperty); }
            set { SetValue(FrameworkElementProperty, value); }
        }

        public IPreviewModel PreviewModel { get; }

        public Point Position
        {
            get { return (Point) GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Point Scale
        {
            get { return (Point) GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public Rect ContentFrame
        {
            get { return (Rect) GetValue(ContentFrameProperty); }
            set { SetValue(ContentFrameProperty, value); }
        }

        public Rect EditResizeThumbsFrame
        {
            get { return (Rect) GetValue(EditResizeThumbsFrameProperty); }
            set { SetValue(EditResizeThumbsFrameProperty, value); }
        }

        public Rect DisplayResizeThumbsFrame
        {
            get { return (Rect) GetValue(DisplayResizeThumbsFrameProperty); }
            set { SetValue(DisplayResizeThumbsFrameProperty, value); }
        }

        /// <summary>
        /// True when editing was disabled at construction or the flag was set later. The setter
        /// raises PropertyChanged so bindings re-evaluate.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly || !_canUserEdit; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Raised only from SaveNewElementBoundaries, and only when offsets or scale differ from
        /// the committed element.
        /// </summary>
        public event EventHandler<GraphicLayerElementChangedEventArgs> GraphicLayerElementChanged;

        /// <summary>
        /// Raised by the Delete menu item with an element rebuilt from the current Position and
        /// Scale.
        /// </summary>
        public event EventHandler<GraphicLayerElementChangedEventArgs> OnRequestDeleteGraphicLayer;

        /// <summary>
        /// Adds a Delete item each time it is called. Its command marks the control read-only
        /// before raising the delete request, so the can-execute check blocks a second request.
        /// </summary>
        public void InitContextMenu()
        {
            var deleteMenuItem = new MenuItem
            {
                Header = Welletec.Pilot.XpsRender.Properties.Resources.DeleteCommon,
                Name = "miDelete",
                Command = new DelegateCommand(() =>
                {
                    IsReadOnly = true;
                    OnRequestDeleteGraphicLayer?.Invoke(this, new GraphicLayerElementChangedEventArgs(BuildGraphicLayerElement()));
                }, () => !IsReadOnly)
            };
            xGraphicLayerContextMenu.Items.Add(deleteMenuItem);
        }

        /// <summary>
        /// Absolute top-left of the committed element for the given page size, derived from its
        /// stored offsets and alignment.
        /// </summary>
        public Point GetGraphicElementCornerLink(Size pageSize)
        {
            return RestoreGraphicLayerCornerLink(pageSize, _graphicElement.OffsetX, _graphicElement.OffsetY);
        }

        /// <summary>
        /// Clamps a proposed Position through CheckCoordinatesForAdorners, using the border's
        /// desired size times the current Scale, the page size and the rotation. The Y check
        /// receives the already clamped X. When the template border cannot be found, the value
        /// passes through unchanged.
        /// </summary>
        private static object CoercePosition(DependencyObject d, object baseValue)
        {
            var position = (Point) baseValue;
            var x = position.X;
            var y = position.Y;
            var graphicElementControl = (GraphicLayerElementControl) d;
            var element =
                graphicElementControl.graphicElementThumb.Template.FindName("borderContainer",
                    graphicElementControl.graphicElementThumb) as Border;
            if (element != null)
            {
                x = CheckCoordinatesForAdorners.CheckX(x, y,
                    new Size(element.DesiredSize.Width*graphicElementControl.Scale.X,
                        element.DesiredSize.Height*graphicElementControl.Scale.Y), graphicElementControl._pageSize,
                    graphicElementControl._rotationAngle);
                y = CheckCoordinatesForAdorners.CheckY(x, y,
                    new Size(element.DesiredSize.Width*graphicElementControl.Scale.X,
                        element.DesiredSize.Height*graphicElementControl.Scale.Y), graphicElementControl._pageSize,
                    graphicElementControl._rotationAngle);
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Applies the rotation to the template border and measures it against the page size, so
        /// its DesiredSize is available to CoercePosition and RestoreGraphicLayerCornerLink.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            var transform = new TransformGroup();
            transform.Children.Add(new RotateTransform(_rotationAngle));
            var originalControl = (GraphicLayerElementControl) sender;
            var borderContainer =
                originalControl.graphicElementThumb?.Template?.FindName("borderContainer",
                    originalControl.graphicElementThumb) as Border;
            if (borderContainer != null)
            {
                borderContainer.RenderTransform = transform;
                borderContainer.Measure(_pageSize);
            }

            // Without content there is nothing to size, so the ratio and the frames keep their
            // defaults.
            FrameworkElement = _graphicElement?.GraphicLayerElementContent?.Element;
            if (FrameworkElement == null)
            {
                return;
            }
            // Forces a layout pass so RenderSize holds real values before the ratio and frames are
            // derived from it.
            UpdateLayout();
            _widthToHeightRatio = FrameworkElement.RenderSize.Width/FrameworkElement.RenderSize.Height;
            InvalidateElementBoundaries();
            InvalidateEditResizeFrame();
        }

        /// <summary>
        /// Forces Left/Top alignment on the committed element before rebuilding it. This makes
        /// RestoreGraphicLayerCornerLink return Position unchanged, so the new offsets are
        /// absolute. For example, a right-aligned element is afterwards stored by its left offset.
        /// </summary>
        private void SaveNewElementBoundaries()
        {
            InvalidateEditResizeFrame();

            _graphicElement.HorizontalAlignment = HorizontalAlignment.Left;
            _graphicElement.VerticalAlignment = VerticalAlignment.Top;

            var updated = BuildGraphicLayerElement();

            if (IsModified(_graphicElement, updated))
            {
                _graphicElement = updated;
                IsReadOnly = true;
                GraphicLayerElementChanged?.Invoke(this, new GraphicLayerElementChangedEventArgs(updated));
            }
        }

        /// <summary>
        /// Exact comparison of offsets and both scale factors only; any other field differing does
        /// not count as a modification.
        /// </summary>
        public bool IsModified(GraphicLayerElement original, GraphicLayerElement updated)
        {
            if (original.OffsetX != updated.OffsetX)
            {
                return true;
            }

            if (original.OffsetY != updated.OffsetY)
            {
                return true;
            }

            if (original.Scale.X != updated.Scale.X)
            {
                return true;
            }

            if (original.Scale.Y != updated.Scale.Y)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-derives Position from the committed offsets, which also passes through coercion, then
        /// rebuilds both display frames.
        /// </summary>
        private void InvalidateElementBoundaries()
        {
            Position = GetGraphicElementCornerLink(_pageSize);
            InvalidateDisplayResizeFrame();
        }

        /// <summary>
        /// Takes the four corners of the scaled rectangle through the thumb's RenderTransform,
        /// offsets them by Position and rotates them about Position. Their min and max form
        /// ContentFrame. For example, 100x50 at 90 degrees, with an identity thumb transform, spans
        /// X from Position.X-50 to Position.X and Y from Position.Y to Position.Y+100.
        /// </summary>
        private void InvalidateDisplayResizeFrame()
        {
            var newElementWidth = FrameworkElement.RenderSize.Width*Scale.X;
            var newElementHeight = FrameworkElement.RenderSize.Height*Scale.Y;

            var newLt = graphicElementThumb.RenderTransform.Transform(new Point(0, 0));
            var newLb = graphicElementThumb.RenderTransform.Transform(new Point(0, newElementHeight));
            var newRb = graphicElementThumb.RenderTransform.Transform(new Point(newElementWidth, newElementHeight));
            var newRt = graphicElementThumb.RenderTransform.Transform(new Point(newElementWidth, 0));

            //find min/max
            var ltTransformed = GetPointPosition(Position.X + newLt.X, Position.Y + newLt.Y);
            var lbTransformed = GetPointPosition(Position.X + newLb.X, Position.Y + newLb.Y);
            var rtTransformed = GetPointPosition(Position.X + newRt.X, Position.Y + newRt.Y);
            var rbTransformed = GetPointPosition(Position.X + newRb.X, Position.Y + newRb.Y);

            var top = Math.Min(ltTransformed.Y, Math.Min(rtTransformed.Y, Math.Min(lbTransformed.Y, rbTransformed.Y)));
            var bottom = Math.Max(ltTransformed.Y, Math.Max(rtTransformed.Y, Math.Max(lbTransformed.Y, rbTransformed.Y)));
            var left = Math.Min(ltTransformed.X, Math.Min(rtTransformed.X, Math.Min(lbTransformed.X, rbTransformed.X)));
            var right = Math.Max(ltTransformed.X, Math.Max(rtTransformed.X, Math.Max(lbTransformed.X, rbTransformed.X)));

            // Right and bottom are padded by twice the left border thickness; the left value is
            // used for both axes.
            ContentFrame =
                new Rect(
                    new Point(left, top),
                    new Point(right + 2*graphicElementThumb.BorderThickness.Left,
                        bottom + 2*graphicElementThumb.BorderThickness.Left));
            DisplayResizeThumbsFrame = GetResizeFrameRect();
        }

        private void InvalidateEditResizeFrame()
        {
            EditResizeThumbsFrame = GetResizeFrameRect();
        }

        /// <summary>
        /// Same size as ContentFrame, moved up and left by half a thumb.
        /// </summary>
        private Rect GetResizeFrameRect()
        {
            return new Rect(
                new Point(ContentFrame.TopLeft.X - ResizeThumbSize/2, ContentFrame.TopLeft.Y - ResizeThumbSize/2),
                new Size(ContentFrame.Width, ContentFrame.Height));
        }

        /// <summary>
        /// Rotates a page point about Position, the element's top-left, by the element angle.
        /// </summary>
        private Point GetPointPosition(double x, double y)
        {
            var transform = new RotateTransform(_rotationAngle, Position.X, Position.Y);
            return transform.Transform(new Point(x, y));
        }

        /// <summary>
        /// Uses the unscaled render size, so dividing a new size by it yields the scale factors.
        /// </summary>
        private Rect GetElementBoundaries()
        {
            return new Rect(new Point(Position.X, Position.Y),
                new Size(FrameworkElement.RenderSize.Width, FrameworkElement.RenderSize.Height));
        }

        /// <summary>
        /// Converts alignment-relative offsets into an absolute top-left. The size comes from the
        /// border's desired size, or the content's when the border is missing, times the committed
        /// scale rather than the live Scale. For example, on a page 600 wide with a width of 100, a
        /// Right offset of 20 gives x=480 and a Center offset of 10 gives x=260.
        /// </summary>
        private Point RestoreGraphicLayerCornerLink(Size pageSize, double xPosition, double yPosition)
        {
            var el = graphicElementThumb.Template.FindName("borderContainer", graphicElementThumb) as Border;
            var width =
                (el?.DesiredSize.Width ?? _graphicElement.GraphicLayerElementContent.Element.DesiredSize.Width) *
                _graphicElement.Scale.X;
            var height =
                (el?.DesiredSize.Height ?? _graphicElement.GraphicLayerElementContent.Element.DesiredSize.Height) *
                _graphicElement.Scale.Y;
            double x;
            switch (_graphicElement.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    x = xPosition;
                    break;
                case HorizontalAlignment.Right:
                    x = pageSize.Width - width - xPosition;
                    break;
                case HorizontalAlignment.Center:
                    x = pageSize.Width/2 - width/2 + xPosition;
                    break;
                default:
                    x = xPosition;
                    break;
            }
            double y;
            switch (_graphicElement.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    y = pageSize.Height - height - yPosition;
                    break;
                case VerticalAlignment.Top:
                    y = yPosition;
                    break;
                case VerticalAlignment.Center:
                    y = pageSize.Height/2 - height/2 + yPosition;
                    break;
                default:
                    y = yPosition;
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Builds the element from the current Position, converted through
        /// RestoreGraphicLayerCornerLink, and the live Scale. Every other field is copied from the
        /// committed element.
        /// </summary>
        private Welletec.Pilot.XpsRender.GraphicLayer.GraphicLayerElement BuildGraphicLayerElement()
        {
            var cornerLink = RestoreGraphicLayerCornerLink(_pageSize, Position.X,
                Position.Y);
            return new Welletec.Pilot.XpsRender.GraphicLayer.GraphicLayerElement(
                _graphicElement.ElementId,
                _graphicElement.ContentId,
                cornerLink.Y,
                cornerLink.X,
                _graphicElement.PositionId,
                Scale,
                _graphicElement.Angle, 
                _graphicElement.VerticalAlignment, 
                _graphicElement.HorizontalAlignment, 
                _graphicElement.ContentType, 
                _graphicElement.MetaData,
                _graphicElement.PageNumber,
                _graphicElement.IsFloating);
        }

        /// <summary>
        /// Keeps the control's scale transform in step with the document zoom, relative to the page
        /// size.
        /// </summary>
        private void OnDocumentZoomChanged(object sender, SizeChangedEventArgs e)
        {
            AdornerHelper.UpdateScaleTransform(e, _pageSize, scaleTransform);
        }

        /// <summary>
        /// Position is coerced on assignment, so the frame follows the clamped point. Marking the
        /// event handled stops it from reaching parent handlers.
        /// </summary>
        private void OnMoveThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            Position = new Point(Position.X + e.HorizontalChange, Position.Y + e.VerticalChange);
            InvalidateDisplayResizeFrame();
            e.Handled = true;
        }

        /// <summary>
        /// Commits the move once the drag ends; intermediate deltas are never saved.
        /// </summary>
        private void OnMoveThumbDragCompleted(object sender, DragCompletedEventArgs arg)
        {
            SaveNewElementBoundaries();
        }


        /// <summary>
        /// Snapshots the unscaled and the scaled bounds that every delta of this resize is measured
        /// against.
        /// </summary>
        private void OnResizeDragStarted(object sender, DragStartedEventArgs e)
        {
            _noScaleBoundaries = GetElementBoundaries();
            _resizeOperationOriginalBoundaries = new Rect(

                new Point(_noScaleBoundaries.X, _noScaleBoundaries.Y),
                new Size(_noScaleBoundaries.Width*Scale.X, _noScaleBoundaries.Height*Scale.Y));
        }

        /// <summary>
        /// Clears the snapshots before saving, so they are valid only while a resize drag is in
        /// progress.
        /// </summary>
        private void OnResizeDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _noScaleBoundaries = Rect.Empty;
            _resizeOperationOriginalBoundaries = Rect.Empty;

            SaveNewElementBoundaries();
        }

        /// <summary>
        /// Converts a drag on one thumb into a ratio-preserving size change and a position shift
        /// that compensates for rotation. The new Scale and Position are applied only if both pass
        /// the minimum-size and non-negative checks. For example, at 60 degrees (cos 0.5), a
        /// horizontal drag of 10 becomes a width change of 20.
        /// </summary>
        private void OnResizeDragDelta(object sender, DragDeltaEventArgs e)
        {
            var resizeThumb = (Thumb) sender;

            //Thumb that holds resize offset needs transformation by element rotation angle
            var alpha = Math.PI*_rotationAngle/180;
            var sinA = Math.Sin(alpha);
            var cosA = Math.Cos(alpha);

            var resizeDirection = (Point) resizeThumb.GetValue(ResizeDirectionProperty);

            double horizontalChangeValue = 0;
            double verticalChangeValue = 0;

            // When the rotation is nearer the horizontal axis than the vertical one the horizontal
            // drag drives the resize; otherwise the vertical drag does, with the other axis derived
            // from the aspect ratio. For
            // example, at 0 degrees (cos 1) with ratio 2, a right-side drag of 10 gives +10 width
            // and +5 height.
            if (Math.Abs(cosA) > Math.Abs(sinA))
            {
                horizontalChangeValue = e.HorizontalChange*resizeDirection.X;

                //If we rotate element on some angle, we should make resize, according to rotation angle. 
                //https://en.wikipedia.org/wiki/Rotation_(mathematics)#Two_dimensions
                horizontalChangeValue = horizontalChangeValue/Math.Abs(cosA);

                verticalChangeValue = horizontalChangeValue/_widthToHeightRatio;
            }
            else
            {
                // For example, at 90 degrees with ratio 2 and direction Y of 1, a vertical drag of
                // 10 gives a height change of 5 and a width change of 10, because the element's
                // width now lies vertically.
                verticalChangeValue = e.VerticalChange*resizeDirection.Y;

                //If we rotate element on some angle, we should make resize, according to rotation angle. 
                //https://en.wikipedia.org/wiki/Rotation_(mathematics)#Two_dimensions
                verticalChangeValue = verticalChangeValue/Math.Abs(sinA)/_widthToHeightRatio;

                //Calculate horizontal change, according to ratio
                horizontalChangeValue = verticalChangeValue*_widthToHeightRatio;
            }

            // Offsets introduced by the rotation, each taken from the other axis's change times
            // the sine. Both are zero at 0 degrees.
            var horizontalRotationInvariantChanging = verticalChangeValue*(sinA);
            var verticalRotationInvariantChanging = horizontalChangeValue*(sinA);

            var widthWithChange = _resizeOperationOriginalBoundaries.Width + horizontalChangeValue;
            var heightWithChange = _resizeOperationOriginalBoundaries.Height + verticalChangeValue;
            if (widthWithChange <= MIN_WIDTH || heightWithChange <= MinHeight)
            {
                return;
            }

            var newSize = new Size(widthWithChange,
                heightWithChange);

            // The shift is relative to the origin captured at drag start, not to the current
            // Position.
            var shift = GetResizePositionShift(resizeThumb, sinA, cosA, horizontalChangeValue,
                verticalChangeValue, horizontalRotationInvariantChanging, verticalRotationInvariantChanging);

            var newPosition = new Point(_noScaleBoundaries.X + shift.X,
                _noScaleBoundaries.Y + shift.Y);
            // A rejected delta leaves Scale and Position as they were after the previous accepted
            // delta.
            if (!ValidateNewBoundaries(newPosition, newSize))
            {
                return;
            }
            // For example, an unscaled size of 200x100 that becomes 210x105 gives a Scale of
            // (1.05, 1.05).
            Scale = new Point(newSize.Width/_noScaleBoundaries.Width, newSize.Height/_noScaleBoundaries.Height);
            Position = newPosition;

            InvalidateDisplayResizeFrame();
        }

        /// <summary>
        /// Picks the origin shift by thumb name. Left thumbs move X by the width change times cos,
        /// and top thumbs move Y by the height change, which keeps the opposite corner fixed;
        /// rotation terms are added only when their signs match the change. At 0 degrees, a
        /// left-top drag growing the element by 10x5 shifts the origin by (-10,-5). Any other thumb
        /// name throws ArgumentException.
        /// </summary>
        private Point GetResizePositionShift(Thumb resizeThumb, double sinA, double cosA, double horizontalDelta,
            double verticalDelta, double rotationHorizontalDelta, double rotationVerticalDelta)
        {
            double xDelta = 0;
            double yDelta = 0;

            switch (resizeThumb.Name)
            {
                case "editResizeLeftTopThumb":
                    xDelta = -horizontalDelta*cosA + (horizontalDelta*rotationHorizontalDelta < 0
                                 ? rotationHorizontalDelta
                                 : 0);
                    yDelta = -verticalDelta + (verticalDelta*rotationVerticalDelta > 0 ? -rotationVerticalDelta : 0);
                    break;
                case "editResizeLeftBottomThumb":
                    xDelta = -horizontalDelta*cosA + (horizontalDelta*rotationHorizontalDelta < 0
                                 ? rotationHorizontalDelta
                                 : 0);
                    Console.WriteLine(String.Format("LBT: Hd:{0}; rHd:{1}; e:{2}", horizontalDelta, rotationHorizontalDelta,
                        xDelta));
                    yDelta = 0 + (verticalDelta*rotationVerticalDelta < 0 ? -rotationVerticalDelta : 0);
                    break;
                case "editResizeRightTopThumb":
                    xDelta = 0 + (horizontalDelta*rotationHorizontalDelta > 0 ? rotationHorizontalDelta : 0);
                    yDelta = -verticalDelta + (verticalDelta*rotationVerticalDelta > 0 ? -rotationVerticalDelta : 0);
                    break;
                case "editResizeRightBottomThumb":
                    xDelta = 0 + (horizontalDelta*rotationHorizontalDelta > 0 ? rotationHorizontalDelta : 0);
                    Console.WriteLine(String.Format("RBT: Hd:{0}; rHd:{1}; e:{2}",horizontalDelta, rotationHorizontalDelta, xDelta));
                    yDelta = 0 + (verticalDelta*rotationVerticalDelta < 0 ? -rotationVerticalDelta : 0);
                    break;
                default:
                    throw new ArgumentException("Unknown resize drag source name: " + resizeThumb.Name);
            }

            return new Point(xDelta, yDelta);
        }

        /// <summary>
        /// Rejects a position left of or above the page origin and any size below the minimums.
        /// </summary>
        private bool ValidateNewBoundaries(Point newPosition, Size newSize)
        {
            if (newPosition.X < 0 || newPosition.Y < 0)
            {
                return false;
            }

            if (newSize.Width < MIN_WIDTH || newSize.Height < MIN_HEIGHT)
            {
                return false;
            }

            return true;
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for plain CLR properties such as IsReadOnly, which have no
        /// dependency property to notify bindings.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
