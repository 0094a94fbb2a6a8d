/*
 * Shows a page's text label as a draggable, rotated element and keeps its canvas position in sync.
 * The constructor formats each Run of the drawn TextBlock with attribute values to build Text,
 * hides the control while a deferred value is present, and picks side objects from the label's
 * alignment. On load, the edge properties chosen by those sides are two-way bound to the
 * TextBlock's canvas position, and dragging feeds offsets to the sides. A completed drag turns
 * centered alignment into left/top, clamps the rotated box to the page and raises
 * PositioningComplete. The four edge dependency properties are coerced against page bounds when
 * KeepWithinPageBounds is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.AlignmentHandler;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Welletec.Pilot.XpsRender.Controls
{
    public partial class LabelControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Each of the four edge properties has a coercion callback that keeps the label inside the
        /// page when KeepWithinPageBounds is true. OnRenderSizeChanged and UserControlLoaded call
        /// CoerceValue to run these callbacks again after size or binding changes.
        /// </summary>
        public static readonly DependencyProperty CanvasTopProperty = DependencyProperty.Register("CanvasTop", typeof(double), typeof(LabelControl), new UIPropertyMetadata(0.0, null, CoerceCanvasTopPropertyValue));

        public static readonly DependencyProperty CanvasBottomProperty = DependencyProperty.Register("CanvasBottom", typeof(double), typeof(LabelControl), new UIPropertyMetadata(0.0, null, CoerceCanvasBottomPropertyValue));

        public static readonly DependencyProperty CanvasRightProperty = DependencyProperty.Register("CanvasRight", typeof(double), typeof(LabelControl), new UIPropertyMetadata(0.0, null, CoerceCanvasRightPropertyValue));

        public static readonly DependencyProperty CanvasLeftProperty = DependencyProperty.Register("CanvasLeft", typeof(double), typeof(LabelControl), new UIPropertyMetadata(0.0, null, CoerceCanvasLeftPropertyValue));

        public static readonly DependencyProperty PreviewModelProperty = DependencyProperty.Register("PreviewModel", typeof(IPreviewModel), typeof(LabelControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty AutomationNameProperty = DependencyProperty.Register("AutomationName", typeof(string), typeof(LabelControl), new UIPropertyMetadata(""));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LabelControl), new UIPropertyMetadata(""));

        /// <summary>
        /// Raised only when a drag ends with real movement. It fires after centered alignment is
        /// converted and the box is clamped, and it carries the final edge values.
        /// </summary>
        public event EventHandler<TextLabelEventArgs> PositioningComplete;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Rotation in degrees, fixed at construction; a NaN label angle is stored as 0.
        /// </summary>
        private readonly double _rotateAngle;

        private readonly IProjectionsRepository _repository;

        /// <summary>
        /// Left position, seeded from the drawn TextBlock and afterwards changed only by the
        /// CanvasLeft CLR setter. Bindings and coercion change the dependency property without
        /// passing through that setter.
        /// </summary>
        private double _x;

        /// <summary>
        /// Top counterpart of _x, changed only by the CanvasTop CLR setter.
        /// </summary>
        private double _y;

        /// <summary>
        /// Created by HandleSides from the label's horizontal alignment. It names the edge property
        /// and the TextBlock path to bind, and it receives the horizontal drag offsets.
        /// </summary>
        private IHorizontalSide _horizontalSide;

        /// <summary>
        /// Vertical counterpart of _horizontalSide, chosen from the vertical alignment.
        /// </summary>
        private IVerticalSide _verticalSide;

        /// <summary>
        /// Starts as canUserEdit and is cleared in create/edit render mode and when the preview
        /// model starts saving; nothing in this class sets it back to true.
        /// </summary>
        private bool _canMove;

        /// <summary>
        /// Kept together with _attributes so CheckLabelSizeAndPosition can format the text again
        /// when a drag completes.
        /// </summary>
        private readonly Dictionary<string, object> _values;

        private readonly List<INAttribute> _attributes;

        /// <summary>
        /// Page size, checked to be positive in the constructor and used for clamping, for the
        /// centered sides and for scaling.
        /// </summary>
        private readonly Size _pageSize;

        /// <summary>
        /// Builds Text before InitializeComponent: each Run is formatted with the attribute values
        /// and each LineBreak adds a newline. PreviewModel must be set before the render-type check
        /// and the SavingChanges subscription. HandleSides runs last because it reads TextLabel and
        /// _pageSize.
        /// </summary>
        public LabelControl(TextLabel textLabel, Size pageSize, IPreviewModel previewModel, Dictionary<string, object> values, List<INAttribute> attributes, bool canUserEdit, IProjectionsRepository repository)
        {
            TextLabel = textLabel;
            _repository = repository;
            // A zero or negative width or height throws; TextLabel and _repository are already
            // assigned by then.
            if (pageSize.Width <= 0.0 || pageSize.Height <= 0.0)
            {
                throw new ArgumentException("Incorrect PageSize", "pageSize");
            }

            _pageSize = pageSize;
            _values = values;
            _attributes = attributes;
            _canMove = canUserEdit;
            StringBuilder stringBuilder = new StringBuilder();
            Dictionary<string, object> attributesValues = XpsWriter.GetAttributesValues(attributes, values, textLabel.HideIfEmptyValue, repository);
            // True when any non-null value's text starts with NumeratorDescription.Deferred.
            bool hasDeferredValue = attributesValues.Any((KeyValuePair<string, object> e) => e.Value != null && e.Value.ToString().StartsWith(NumeratorDescription.Deferred));
            TextBlock = BarcodeLabelsDrawer.DrawTextBlock(textLabel);
            _x = Canvas.GetLeft(TextBlock);
            _y = Canvas.GetTop(TextBlock);
            // Inline types other than Run and LineBreak add nothing to the formatted text.
            foreach (Inline inline in TextBlock.Inlines)
            {
                if (inline is Run run)
                {
                    stringBuilder.Append(DictionaryStringFormatterEx.Format(run.Text, attributesValues));
                }

                if (inline is LineBreak)
                {
                    stringBuilder.AppendLine();
                }
            }

            // The label is emptied and collapsed only when a deferred value exists and the
            // formatted text still contains the marker. A deferred value in an attribute the text
            // does not use leaves the label visible.
            if (hasDeferredValue && stringBuilder.ToString().Contains(NumeratorDescription.Deferred))
            {
                Text = string.Empty;
                base.Visibility = Visibility.Collapsed;
            }
            else
            {
                Text = stringBuilder.ToString();
            }

            // AutomationName takes the TextBlock's own text, not the formatted Text.
            AutomationName = TextBlock.Text;
            // The NaN angle is replaced on the TextLabel object itself, so the rotation matrix in
            // CheckLabelSizeAndPosition also sees 0.
            if (double.IsNaN(textLabel.Angle))
            {
                textLabel.Angle = 0.0;
            }

            _rotateAngle = textLabel.Angle;
            IsFloating = textLabel.Floating;
            PreviewModel = previewModel;
            // Create or edit render mode locks the label regardless of canUserEdit.
            if (PreviewModel.RenderType.IsCreateOrEdit())
            {
                _canMove = false;
            }

            PreviewModel.SavingChanges += PreviewModel_SavingChanges;
            InitializeComponent();
            HandleSides();
        }

        /// <summary>
        /// Once saving starts, the label can no longer be dragged. The property name is passed
        /// explicitly because CallerMemberName would supply this handler's name instead.
        /// </summary>
        private void PreviewModel_SavingChanges(object sender, EventArgs e)
        {
            _canMove = false;
            NotifyOfPropertyChange("CanMove");
        }

        /// <summary>
        /// Edge coercion depends on the measured template text size, so a new render size runs all
        /// four coercions again.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CoerceValue(CanvasTopProperty);
            CoerceValue(CanvasLeftProperty);
            CoerceValue(CanvasRightProperty);
            CoerceValue(CanvasBottomProperty);
        }

        public bool CanMove => _canMove;

        /// <summary>
        /// Formats with the current culture: left 12.5 and top 30 read "12.5;30", or "12,5;30"
        /// where the comma is the decimal separator.
        /// </summary>
        public string TLPosition => $"{_x};{_y}";

        /// <summary>
        /// The setter records the requested value in _x before SetValue, so _x keeps the uncoerced
        /// input even when clamping changes the stored value.
        /// </summary>
        public double CanvasLeft
        {
            get
            {
                return (double)GetValue(CanvasLeftProperty);
            }
            set
            {
                _x = value;
                SetValue(CanvasLeftProperty, value);
            }
        }

        /// <summary>
        /// Unlike CanvasLeft and CanvasTop, setting the right or bottom edge does not update _x or
        /// _y.
        /// </summary>
        public double CanvasRight
        {
            get
            {
                return (double)GetValue(CanvasRightProperty);
            }
            set
            {
                SetValue(CanvasRightProperty, value);
            }
        }

        public double CanvasBottom
        {
            get
            {
                return (double)GetValue(CanvasBottomProperty);
            }
            set
            {
                SetValue(CanvasBottomProperty, value);
            }
        }

        public double CanvasTop
        {
            get
            {
                return (double)GetValue(CanvasTopProperty);
            }
            set
            {
                _y = value;
                SetValue(CanvasTopProperty, value);
            }
        }

        public IPreviewModel PreviewModel
        {
            get
            {
                return (IPreviewModel)GetValue(PreviewModelProperty);
            }
            set
            {
                SetValue(PreviewModelProperty, value);
            }
        }

        /// <summary>
        /// When true, dragging stays allowed after the document is signed; read-only mode and
        /// CanMove still apply.
        /// </summary>
        public bool IsFloating { get; set; }

        public string AutomationName
        {
            get
            {
                return (string)GetValue(AutomationNameProperty);
            }
            set
            {
                SetValue(AutomationNameProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Drawn from the TextLabel by BarcodeLabelsDrawer. Its canvas position is two-way bound to
        /// the alignment-chosen edge properties when the control loads.
        /// </summary>
        public TextBlock TextBlock { get; private set; }

        public TextLabel TextLabel { get; }

        /// <summary>
        /// Delegates to AdornerHelper.UpdateScaleTransform with the page size and the
        /// scaleTransform element.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdornerHelper.UpdateScaleTransform(e, _pageSize, scaleTransform);
        }

        /// <summary>
        /// Returns the value unchanged unless KeepWithinPageBounds is true and the thumb template's
        /// FormattedTextBlock is found. Otherwise CheckX clamps it using the vertical edge that
        /// matches the TextBlock's vertical alignment (CanvasTop for Top, CanvasBottom otherwise),
        /// along with the template block's desired size, the page size and the rotation.
        /// </summary>
        private static object CoerceCanvasLeftPropertyValue(DependencyObject d, object baseValue)
        {
            double left = (double)baseValue;
            LabelControl labelControl = (LabelControl)d;
            if (labelControl.TextLabel?.KeepWithinPageBounds != true)
            {
                return left;
            }

            TextBlock textBlock = labelControl.textNoteThumb.Template.FindName("FormattedTextBlock", labelControl.textNoteThumb) as TextBlock;
            if (textBlock == null)
            {
                return left;
            }

            double y = labelControl.TextBlock.VerticalAlignment == VerticalAlignment.Top ? labelControl.CanvasTop : labelControl.CanvasBottom;
            left = CheckCoordinatesForAdorners.CheckX(left, y, textBlock.DesiredSize, labelControl._pageSize, labelControl._rotateAngle);
            return left;
        }

        /// <summary>
        /// Same steps as the left-edge coercion, applied to the right edge value.
        /// </summary>
        private static object CoerceCanvasRightPropertyValue(DependencyObject d, object baseValue)
        {
            double right = (double)baseValue;
            LabelControl labelControl = (LabelControl)d;
            if (labelControl.TextLabel?.KeepWithinPageBounds != true)
            {
                return right;
            }

            TextBlock textBlock = labelControl.textNoteThumb.Template.FindName("FormattedTextBlock", labelControl.textNoteThumb) as TextBlock;
            if (textBlock == null)
            {
                return right;
            }

            double y = labelControl.TextBlock.VerticalAlignment == VerticalAlignment.Top ? labelControl.CanvasTop : labelControl.CanvasBottom;
            right = CheckCoordinatesForAdorners.CheckX(right, y, textBlock.DesiredSize, labelControl._pageSize, labelControl._rotateAngle);
            return right;
        }

        /// <summary>
        /// Vertical counterpart of the horizontal coercions, clamped by CheckY.
        /// </summary>
        private static object CoerceCanvasTopPropertyValue(DependencyObject d, object baseValue)
        {
            double top = (double)baseValue;
            LabelControl labelControl = (LabelControl)d;
            if (labelControl.TextLabel?.KeepWithinPageBounds != true)
            {
                return top;
            }

            TextBlock textBlock = labelControl.textNoteThumb.Template.FindName("FormattedTextBlock", labelControl.textNoteThumb) as TextBlock;
            if (textBlock == null)
            {
                return top;
            }

            // Y clamping needs the other axis: the left edge for left-aligned text, otherwise the
            // right edge.
            double x = labelControl.TextBlock.HorizontalAlignment == HorizontalAlignment.Left ? labelControl.CanvasLeft : labelControl.CanvasRight;
            top = CheckCoordinatesForAdorners.CheckY(x, top, textBlock.DesiredSize, labelControl._pageSize, labelControl._rotateAngle);
            return top;
        }

        /// <summary>
        /// Same steps as the top-edge coercion, applied to the bottom edge value.
        /// </summary>
        private static object CoerceCanvasBottomPropertyValue(DependencyObject d, object baseValue)
        {
            double bottom = (double)baseValue;
            LabelControl labelControl = (LabelControl)d;
            if (labelControl.TextLabel?.KeepWithinPageBounds != true)
            {
                return bottom;
            }

            TextBlock textBlock = labelControl.textNoteThumb.Template.FindName("FormattedTextBlock", labelControl.textNoteThumb) as TextBlock;
            if (textBlock == null)
            {
                return bottom;
            }

            double x = labelControl.TextBlock.HorizontalAlignment == HorizontalAlignment.Left ? labelControl.CanvasLeft : labelControl.CanvasRight;
            bottom = CheckCoordinatesForAdorners.CheckY(x, bottom, textBlock.DesiredSize, labelControl._pageSize, labelControl._rotateAngle);
            return bottom;
        }

        /// <summary>
        /// Arguments go in the top, left, right, bottom order that the TextLabelEventArgs
        /// constructor expects.
        /// </summary>
        private void PositionChangedInvoke(double top, double left, double right, double bottom)
        {
            PositioningComplete?.Invoke(this, new TextLabelEventArgs(top, left, right, bottom));
        }

        private void TextNoteThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // No movement happens in read-only mode, when the document is signed and the label is
            // not floating, or when moving is locked.
            if (PreviewModel.IsReadOnly || !IsFloating && PreviewModel.SignatureViewModel.IsSigned || !CanMove)
            {
                return;
            }

            // Converts degrees to radians: for example, 30° gives about 0.5236, which
            // AdornerHelper.GetOffset receives together with the drag event.
            double angleInRadians = Math.PI * _rotateAngle / 180.0;
            Vector offset = AdornerHelper.GetOffset(e, angleInRadians);
            _horizontalSide.AddHorizontalOffset(offset.X);
            _verticalSide.AddVerticalOffset(offset.Y);
            // Marking the event handled stops it from reaching handlers further along the route.
            e.Handled = true;
        }

        private void TextNoteThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Besides the drag guards, a drag that moved less than 0.001 on both axes counts as no
            // move, so nothing is clamped or raised.
            if (PreviewModel.IsReadOnly || !IsFloating && PreviewModel.SignatureViewModel.IsSigned || !CanMove || Math.Abs(e.HorizontalChange) < 0.001 && Math.Abs(e.VerticalChange) < 0.001)
            {
                return;
            }

            // Only the TextLabel's stored alignment changes here; the current side objects stay in
            // use until HandleSides runs again on the next load.
            ChangeCenteredTextLabelOnMove();
            CheckLabelSizeAndPosition(_values, _attributes);
            // Raised after clamping, so listeners get the corrected edge values.
            PositionChangedInvoke(CanvasTop, CanvasLeft, CanvasRight, CanvasBottom);
        }

        /// <summary>
        /// Two-way binds the edge properties chosen by the sides to the TextBlock paths they name,
        /// then rebuilds the sides and applies the rotation to the thumb. It forces a layout pass
        /// so the template text has a DesiredSize before the two bound edges are coerced.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            Binding bindingExpressionBase = new Binding(_verticalSide.VerticalPath)
            {
                Source = TextBlock,
                Mode = BindingMode.TwoWay
            };
            SetBinding(_verticalSide.CanvasVerticalSide, bindingExpressionBase);
            bindingExpressionBase = new Binding(_horizontalSide.HorizontalPath)
            {
                Source = TextBlock,
                Mode = BindingMode.TwoWay
            };
            SetBinding(_horizontalSide.CanvasHorizontalSide, bindingExpressionBase);
            HandleSides();
            RotateTransform renderTransform = new RotateTransform(_rotateAngle);
            textNoteThumb.RenderTransform = renderTransform;
            UpdateLayout();
            CoerceValue(_verticalSide.CanvasVerticalSide);
            CoerceValue(_horizontalSide.CanvasHorizontalSide);
        }

        private void CopyTextClicked(object sender, RoutedEventArgs e)
        {
            // Copies the formatted Text, which is empty when a deferred value hid the label.
            if (TextBlock != null)
            {
                ClipboardHandler.SetText(Text);
            }
        }

        /// <summary>
        /// Any left click on the label clears the annotation selection.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PreviewModel.AnnotationViewModel.UnselectAllAnnotations();
        }

        /// <summary>
        /// Left and Right map to edge sides, while Center and Stretch both map to centered sides
        /// that need the page size; any other value throws. After both sides are chosen,
        /// ClearOpposite is called on each.
        /// </summary>
        private void HandleSides()
        {
            switch (TextLabel.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    _horizontalSide = new LeftSide(this);
                    break;
                case HorizontalAlignment.Center:
                    _horizontalSide = new CenterXSide(this, _pageSize);
                    break;
                case HorizontalAlignment.Right:
                    _horizontalSide = new RightSide(this);
                    break;
                case HorizontalAlignment.Stretch:
                    _horizontalSide = new CenterXSide(this, _pageSize);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (TextLabel.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    _verticalSide = new TopSide(this);
                    break;
                case VerticalAlignment.Center:
                    _verticalSide = new CenterYSide(this, _pageSize);
                    break;
                case VerticalAlignment.Bottom:
                    _verticalSide = new BottomSide(this);
                    break;
                case VerticalAlignment.Stretch:
                    _verticalSide = new CenterYSide(this, _pageSize);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _horizontalSide.ClearOpposite();
            _verticalSide.ClearOpposite();
        }

        /// <summary>
        /// Formats the text again as the constructor does, adding creation_time as DateTime.Now. It
        /// then measures the text and moves the label so that its rotated box passes the
        /// page-bounds check.
        /// </summary>
        private void CheckLabelSizeAndPosition(Dictionary<string, object> values, IReadOnlyList<INAttribute> attributes)
        {
            StringBuilder stringBuilder = new StringBuilder();
            Dictionary<string, object> attributesValues = XpsWriter.GetAttributesValues(attributes, values, TextLabel.HideIfEmptyValue, _repository);
            attributesValues.Add("creation_time", DateTime.Now);
            bool hasDeferredValue = attributesValues.Any((KeyValuePair<string, object> e) => e.Value != null && e.Value.ToString().StartsWith(NumeratorDescription.Deferred));
            foreach (Inline inline in TextBlock.Inlines)
            {
                if (inline is Run run)
                {
                    stringBuilder.Append(DictionaryStringFormatterEx.Format(run.Text, attributesValues));
                }

                if (inline is LineBreak)
                {
                    stringBuilder.AppendLine();
                }
            }

            string text;
            if (hasDeferredValue && stringBuilder.ToString().Contains(NumeratorDescription.Deferred))
            {
                text = string.Empty;
            }
            else
            {
                text = stringBuilder.ToString();
            }

            Size size = BarcodeLabelsDrawer.MeasureTextblock(TextBlock, text);
            double horizontalOffset = _horizontalSide.HorizontalOffset;
            double verticalOffset = _verticalSide.VerticalOffset;
            // The four corners of the unrotated box, with the side offsets as the top-left corner:
            // point2 is bottom-left, point3 top-right and point4 bottom-right.
            Point point = new Point(horizontalOffset, verticalOffset);
            Point point2 = new Point(horizontalOffset, verticalOffset + size.Height);
            Point point3 = new Point(horizontalOffset + size.Width, verticalOffset);
            Point point4 = new Point(horizontalOffset + size.Width, verticalOffset + size.Height);
            Matrix identity = Matrix.Identity;
            // Rotates about the top-left corner by Angle degrees. With offsets (100, 50), size
            // 40×10 and 90°, top-right (140, 50) becomes (100, 90), bottom-left (100, 60) becomes
            // (90, 50) and bottom-right (140, 60) becomes (90, 90).
            identity.RotateAtPrepend(TextLabel.Angle, horizontalOffset, verticalOffset);
            Point point5 = identity.Transform(point2);
            Point point6 = identity.Transform(point3);
            Point point7 = identity.Transform(point4);
            // As in the edge coercions, only a label kept within the page is pulled back inside it.
            if (TextLabel?.KeepWithinPageBounds == true)
            {
                // CheckFarestCoordinate gets the anchor, the three rotated corners in top-right,
                // bottom-right, bottom-left order, and the page width or height.
                point.X = PositioningHelper.CheckFarestCoordinate(point.X, point6.X, point7.X, point5.X, _pageSize.Width);
                point.Y = PositioningHelper.CheckFarestCoordinate(point.Y, point6.Y, point7.Y, point5.Y, _pageSize.Height);
            }
            // Only the relative Add calls are used, so each offset is zeroed by adding its
            // negation and then the target is added. For example, an offset of 120 with a target
            // of 100 goes 120 → 0 → 100. Without the bounds check, the target equals the current
            // offset.
            _horizontalSide.AddHorizontalOffset(-_horizontalSide.HorizontalOffset);
            _horizontalSide.AddHorizontalOffset(point.X);
            _verticalSide.AddVerticalOffset(-_verticalSide.VerticalOffset);
            _verticalSide.AddVerticalOffset(point.Y);
        }

        /// <summary>
        /// After a move, a label centered horizontally or vertically (including Stretch, which
        /// HandleSides also maps to a centered side) is stored as left or top aligned.
        /// </summary>
        private void ChangeCenteredTextLabelOnMove()
        {
            if (_horizontalSide is CenterXSide)
            {
                TextLabel.HorizontalAlignment = HorizontalAlignment.Left;
            }

            if (_verticalSide is CenterYSide)
            {
                TextLabel.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        protected virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
