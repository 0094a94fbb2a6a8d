/*
 * A WPF control that shows a facsimile image on a page of fixed size. The user can drag the image
 * to move it, or drag four corner handles to resize it while its aspect ratio is kept, and the
 * final placement is reported through FacsimileChaged. The constructor decodes the image from the
 * facsimile's stream. The Loaded handler then measures the templated image, binds X and Y two-way
 * to its Canvas position, rotates the thumb and handles, and places the image from the stored
 * alignment and offsets. Handle positions live in the X…Point/Y…Point properties: each drag step
 * nudges them, and they are rebuilt from X and Y when a move ends.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Facsimile;

namespace Welletec.Pilot.XpsRender.Controls
{
    /// <summary>
    /// Immutable set of four corner positions produced by GetFacsimilePoints, each relative to the
    /// image's top-left corner.
    /// </summary>
    public class FacsimilePoints
    {
        public FacsimilePoints(Point leftTop, Point leftBottom, Point rightTop, Point rightBottom)
        {
            LeftTop = leftTop;
            LeftBottom = leftBottom;
            RightTop = rightTop;
            RightBottom = rightBottom;
        }

        public Point LeftTop { get; private set; }
        public Point LeftBottom { get; private set; }
        public Point RightTop { get; private set; }
        public Point RightBottom { get; private set; }
    }

    /// <summary>
    /// Interaction logic for FacsimileControl.xaml
    /// </summary>
    public partial class FacsimileControl : UserControl
    {
        /// <summary>
        /// Page size in the same units as X and Y. The constructor checks that it is positive, and
        /// it bounds coercion, moves and alignment.
        /// </summary>
        private Size _pageSize;
        /// <summary>
        /// Facsimile being edited. Its stream is decoded once in the constructor, and
        /// ImageThumbDragCompleted overwrites its alignments with Left and Top.
        /// </summary>
        private readonly Facsimile.Facsimile _facsimle;
        public static readonly DependencyProperty SourceImageProperty =
            DependencyProperty.Register("SourceImage", typeof(ImageSource), typeof(FacsimileControl), new PropertyMetadata(null));

        /// <summary>
        /// Left edge of the image. On load it is bound two-way to the templated image's
        /// Canvas.Left, and every value passes through CoerceXPropertyValue first.
        /// </summary>
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0, null, CoerceXPropertyValue));

        /// <summary>
        /// Top edge of the image, bound to Canvas.Top on load and coerced by CoerceYPropertyValue.
        /// </summary>
        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0, null, CoerceYPropertyValue));

        /// <summary>
        /// Displayed image size. It starts at the decoded bitmap size, is multiplied by the stored
        /// scale on load, and is then changed by the corner handles.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Canvas positions of the four resize handles. They are kept apart from X and Y so each
        /// can be nudged during a drag, and RestoreResizePoints recomputes all of them.
        /// </summary>
        public static readonly DependencyProperty YLeftTopPointProperty =
            DependencyProperty.Register("YLeftTopPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty XLeftTopPointProperty =
            DependencyProperty.Register("XLeftTopPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));



        public static readonly DependencyProperty YLeftBottomPointProperty =
            DependencyProperty.Register("YLeftBottomPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty XLeftBottomPointProperty =
            DependencyProperty.Register("XLeftBottomPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));



        public static readonly DependencyProperty YRightTopPointProperty =
            DependencyProperty.Register("YRightTopPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty XRightTopPointProperty =
            DependencyProperty.Register("XRightTopPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));



        public static readonly DependencyProperty YRightBottomPointProperty =
            DependencyProperty.Register("YRightBottomPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty XRightBottomPointProperty =
            DependencyProperty.Register("XRightBottomPoint", typeof(double), typeof(FacsimileControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Handle size. GetFacsimilePoints insets the right and bottom handles by this amount so
        /// they stay within the image.
        /// </summary>
        public static readonly DependencyProperty PointSizeProperty =
            DependencyProperty.Register("PointSize", typeof(int), typeof(FacsimileControl), new PropertyMetadata(0));

        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register("CanEdit", typeof(bool), typeof(FacsimileControl), new PropertyMetadata(false));

        public double X
        {
            get
            {
                return (double)GetValue(XProperty);
            }
            set
            {
                SetValue(XProperty, value);
            }
        }

        public double Y
        {
            get
            {
                return (double)GetValue(YProperty);
            }
            set
            {
                SetValue(YProperty, value);
            }
        }

        public ImageSource SourceImage
        {
            get
            {
                return (ImageSource)GetValue(SourceImageProperty);
            }
            set
            {
                SetValue(SourceImageProperty, value);
            }
        }

        public double ImageWidth
        {
            get
            {
                return (double)GetValue(ImageWidthProperty);
            }
            set
            {
                SetValue(ImageWidthProperty, value);
            }
        }

        public double ImageHeight
        {
            get
            {
                return (double)GetValue(ImageHeightProperty);
            }
            set
            {
                SetValue(ImageHeightProperty, value);
            }
        }

        public double YLeftTopPoint
        {
            get
            {
                return (double)GetValue(YLeftTopPointProperty);
            }
            set
            {
                SetValue(YLeftTopPointProperty, value);
            }
        }
        public double XLeftTopPoint
        {
            get
            {
                return (double)GetValue(XLeftTopPointProperty);
            }
            set
            {
                SetValue(XLeftTopPointProperty, value);
            }
        }
        public double YLeftBottomPoint
        {
            get
            {
                return (double)GetValue(YLeftBottomPointProperty);
            }
            set
            {
                SetValue(YLeftBottomPointProperty, value);
            }
        }
        public double XLeftBottomPoint
        {
            get
            {
                return (double)GetValue(XLeftBottomPointProperty);
            }
            set
            {
                SetValue(XLeftBottomPointProperty, value);
            }
        }
        public double YRightTopPoint
        {
            get
            {
                return (double)GetValue(YRightTopPointProperty);
            }
            set
            {
                SetValue(YRightTopPointProperty, value);
            }
        }
        public double XRightTopPoint
        {
            get
            {
                return (double)GetValue(XRightTopPointProperty);
            }
            set
            {
                SetValue(XRightTopPointProperty, value);
            }
        }
        public double YRightBottomPoint
        {
            get
            {
                return (double)GetValue(YRightBottomPointProperty);
            }
            set
            {
                SetValue(YRightBottomPointProperty, value);
            }
        }
        public double XRightBottomPoint
        {
            get
            {
                return (double)GetValue(XRightBottomPointProperty);
            }
            set
            {
                SetValue(XRightBottomPointProperty, value);
            }
        }

        public int PointSize
        {
            get
            {
                return (int)GetValue(PointSizeProperty);
            }
            set
            {
                SetValue(PointSizeProperty, value);
            }
        }

        public bool CanEdit
        {
            get
            {
                return (bool)GetValue(CanEditProperty);
            }
            set
            {
                SetValue(CanEditProperty, value);
            }
        }

        /// <summary>
        /// Partly transparent brush (alpha 64 of 255), created in the constructor before
        /// InitializeComponent.
        /// </summary>
        public SolidColorBrush BorderTransparentBrush { get; set; }

        /// <summary>
        /// Raised only from ImageThumbDragCompleted, carrying a new Facsimile built from the
        /// current position, scale and angle.
        /// </summary>
        public event EventHandler<FacsimileChangedEventArgs> FacsimileChaged;

        /// <summary>
        /// Image size measured on load before the stored scale is applied; _scale is computed
        /// against this baseline.
        /// </summary>
        private double _widthStandart;
        private double _heightStandart;
        /// <summary>
        /// Current scale relative to the measured baseline, e.g. 300 wide over a 200 baseline gives
        /// 1.5. It is sent out with the changed facsimile.
        /// </summary>
        private Point _scale;
        /// <summary>
        /// Rotation in degrees, taken from the facsimile and converted to radians at each drag
        /// step.
        /// </summary>
        private double _rotationAngle;
        /// <summary>
        /// Baseline width divided by height; the resize handlers use it to derive one side from the
        /// other. A zero height on load makes it infinite or NaN.
        /// </summary>
        private double _aspect;
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdornerHelper.UpdateScaleTransform(e, _pageSize, scaleTransform);
            // Border thickness is the inverse of the horizontal scale, e.g. ScaleX 2 gives 0.5, so
            // the scaled border keeps one unit on screen.
            var scale = 1 / scaleTransform.ScaleX;
            facsimileThumb.BorderThickness = new Thickness(scale);
        }

        public FacsimileControl(Size pageSize, Facsimile.Facsimile facsimile, bool canUserEdit)
        {
            // Every later position is bounded by the page size, so an empty or negative page is
            // refused up front.
            if (pageSize.Width <= 0 || pageSize.Height <= 0)
            {
                throw new ArgumentException(@"Incorrect PageSize", "pageSize");
            }

            CanEdit = canUserEdit;
            BorderTransparentBrush = new SolidColorBrush(Color.FromArgb(64, 255, 165, 0));

            InitializeComponent();

            _pageSize = pageSize;

            _facsimle = facsimile;

            // Rewinds the stream so decoding starts at the first byte even if the stream was read
            // before.
            _facsimle.Stream.Position = 0;
            var bma = new BitmapImage();
            bma.BeginInit();
            bma.StreamSource = _facsimle.Stream;
            // OnLoad decodes the whole bitmap inside EndInit, so the image no longer needs the
            // stream afterwards; Freeze then makes it immutable.
            bma.CacheOption = BitmapCacheOption.OnLoad;
            bma.EndInit();
            bma.Freeze();

            SourceImage = bma;
            // Starts at the bitmap's own size. The stored scale is applied only in
            // UserControlLoaded, after the baseline is measured.
            ImageWidth = SourceImage.Width;
            ImageHeight = SourceImage.Height;
            _scale = _facsimle.Scale;
            _rotationAngle = facsimile.Angle;
            PointSize = 10;
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // The image lives in the thumb's template. If it is missing, no binding, rotation or
            // placement is set up.
            var imageSource = (Image)facsimileThumb.Template.FindName("imageSource", facsimileThumb);
            if (imageSource == null)
            {
                return;
            }

            // The baseline comes from the image's Width and Height after measuring against the
            // page, and is captured before any scaling.
            imageSource.Measure(_pageSize);
            _widthStandart = imageSource.Width;
            _heightStandart = imageSource.Height;
            _aspect = _widthStandart / _heightStandart;

            // Two-way bindings make X and Y drive the image's Canvas position, and each write
            // still passes through the coercion callbacks.
            var binding = new Binding("(Canvas.Top)")
            {
                Source = imageSource,
                Mode = BindingMode.TwoWay
            };

            SetBinding(YProperty, binding);

            binding = new Binding("(Canvas.Left)")
            {
                Source = imageSource,
                Mode = BindingMode.TwoWay
            };

            SetBinding(XProperty, binding);

            // One TransformGroup is shared by the thumb and all four handles, so they all carry
            // the same rotation.
            var rotation = new RotateTransform(_rotationAngle);
            var transforms = new TransformGroup
            {
                Children = new TransformCollection { rotation }
            };

            facsimileThumb.RenderTransform = transforms;
            leftTopPoint.RenderTransform = transforms;
            leftBottomPoint.RenderTransform = transforms;
            rightTopPoint.RenderTransform = transforms;
            rightBottomPoint.RenderTransform = transforms;

            // Forces a layout pass so the template and bindings are current before sizes and
            // positions are set.
            UpdateLayout();

            // Applies the stored scale to the baseline, e.g. 200 × 100 with scale (1.5, 1.5)
            // becomes 300 × 150.
            ImageWidth *= _scale.X;
            ImageHeight *= _scale.Y;

            // A throwaway Image only carries the scaled size into the alignment arithmetic.
            Point corner = GetFacsimileCornerLink(_facsimle, _pageSize, new Image { Width = ImageWidth, Height = ImageHeight });
            X = corner.X;
            Y = corner.Y;

            // The left-top handle sits at the image corner, because a rotation about the origin
            // leaves (0, 0) in place. The other handles are offsets from it.
            XLeftTopPoint = X;
            YLeftTopPoint = Y;

            var facsimilePoints = GetFacsimilePoints(imageSource.Width, imageSource.Height);

            XLeftBottomPoint = X + facsimilePoints.LeftBottom.X;
            YLeftBottomPoint = Y + facsimilePoints.LeftBottom.Y;

            XRightTopPoint = X + facsimilePoints.RightTop.X;
            YRightTopPoint = Y + facsimilePoints.RightTop.Y;

            XRightBottomPoint = X + facsimilePoints.RightBottom.X;
            YRightBottomPoint = Y + facsimilePoints.RightBottom.Y;
        }

        /// <summary>
        /// Page-space corner for the facsimile's stored offsets and alignment.
        /// </summary>
        private Point GetFacsimileCornerLink(IFacsimile facsimile, Size pageSize, Image image)
        {
            return RestoreFacsimileCornerLink(facsimile, pageSize, image, facsimile.OffsetX, facsimile.OffsetY);
        }

        /// <summary>
        /// Turns an offset measured from the aligned edge into a distance from the page's left and
        /// top. With page width 800, image width 200 and offset 50, Left gives 50, Right gives 800
        /// - 200 - 50 = 550, and Center gives 400 - 100 + 50 = 350. The vertical axis works the
        /// same way, with Bottom as the far edge. Unknown alignments fall back to the raw offset.
        /// </summary>
        private Point RestoreFacsimileCornerLink(IFacsimile facsimile, Size pageSize, Image image, double xPosition, double yPosition)
        {
            double xStart;
            switch (facsimile.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    xStart = xPosition;
                    break;
                case HorizontalAlignment.Right:
                    xStart = (pageSize.Width - image.Width - xPosition);
                    break;
                case HorizontalAlignment.Center:
                    xStart = ((pageSize.Width / 2) - (image.Width / 2) + xPosition);
                    break;
                default:
                    xStart = xPosition;
                    break;
            }

            double yStart;
            switch (facsimile.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    yStart = (pageSize.Height - image.Height - yPosition);
                    break;
                case VerticalAlignment.Top:
                    yStart = yPosition;
                    break;
                case VerticalAlignment.Center:
                    yStart = (pageSize.Height / 2 - image.Height / 2 + yPosition);
                    break;
                default:
                    yStart = yPosition;
                    break;
            }

            return new Point(xStart, yStart);
        }

        /// <summary>
        /// Builds the image rectangle at the proposed X and the current Y, rotates its corners
        /// about the top-left, and passes the four resulting X values, in the order top-left,
        /// top-right, bottom-right, bottom-left, with the page width to
        /// PositioningHelper.CheckFarestCoordinate. Its result is stored.
        /// </summary>
        private static object CoerceXPropertyValue(DependencyObject d, object baseValue)
        {
            var control = (FacsimileControl)d;
            double xPos = (double)baseValue;
            double yPos = control.Y;
            var p1 = new Point(xPos, yPos);
            var p2 = new Point(xPos, yPos + control.ImageHeight);
            var p3 = new Point(xPos + control.ImageWidth, yPos);
            var p4 = new Point(xPos + control.ImageWidth, yPos + control.ImageHeight);
            var matrix = Matrix.Identity;
            matrix.RotateAtPrepend(control._rotationAngle, xPos, yPos);
            var p2Rotated = matrix.Transform(p2);
            var p3Rotated = matrix.Transform(p3);
            var p4Rotated = matrix.Transform(p4);
            return PositioningHelper.CheckFarestCoordinate(p1.X, p3Rotated.X, p4Rotated.X, p2Rotated.X, control._pageSize.Width);
        }

        /// <summary>
        /// Vertical counterpart of CoerceXPropertyValue, using the proposed Y, the current X and
        /// the page height.
        /// </summary>
        private static object CoerceYPropertyValue(DependencyObject d, object baseValue)
        {
            var control = (FacsimileControl)d;
            double xPos = control.X;
            double yPos = (double)baseValue;
            var p1 = new Point(xPos, yPos);
            var p2 = new Point(xPos, yPos + control.ImageHeight);
            var p3 = new Point(xPos + control.ImageWidth, yPos);
            var p4 = new Point(xPos + control.ImageWidth, yPos + control.ImageHeight);
            var matrix = Matrix.Identity;
            matrix.RotateAtPrepend(control._rotationAngle, xPos, yPos);
            var p2Rotated = matrix.Transform(p2);
            var p3Rotated = matrix.Transform(p3);
            var p4Rotated = matrix.Transform(p4);
            return PositioningHelper.CheckFarestCoordinate(p1.Y, p3Rotated.Y, p4Rotated.Y, p2Rotated.Y, control._pageSize.Height);
        }

        private void ImageThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The drag offset is computed with the angle in radians and added to X and Y, which
            // coercion may then adjust.
            double angle = Math.PI * _rotationAngle / 180;
            var offset = AdornerHelper.GetOffset(e, angle);

            X += offset.X;
            Y += offset.Y;

            // Handles follow the raw drag change only while Y is not within 0.001 of 0 or of page
            // height minus image height, so they stop when the image sits at the top or bottom
            // edge. The horizontal test below works the same way.
            if (Math.Abs(Y - (_pageSize.Height - ImageHeight)) > 0.001 //bottom border
                && Math.Abs(Y) > 0.001)
            {
                YLeftTopPoint += e.VerticalChange;
                YLeftBottomPoint += e.VerticalChange;
                YRightTopPoint += e.VerticalChange;
                YRightBottomPoint += e.VerticalChange;
            }

            if (Math.Abs(X - (_pageSize.Width - ImageWidth)) > 0.001//right border
                && Math.Abs(X) > 0.001)
            {
                XLeftTopPoint += e.HorizontalChange;
                XLeftBottomPoint += e.HorizontalChange;
                XRightTopPoint += e.HorizontalChange;
                XRightBottomPoint += e.HorizontalChange;
            }

            // Marks the routed drag event as handled so no further handlers receive it.
            e.Handled = true;
        }

        private void ImageThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Handles that drifted with raw drag steps are rebuilt from the final X and Y, whether
            // or not anyone listens to the event.
            RestoreResizePoints();

            if (FacsimileChaged != null)
            {
                var image = (Image)facsimileThumb.Template.FindName("imageSource", facsimileThumb);
                // Forcing Left/Top alignment on the stored facsimile makes
                // RestoreFacsimileCornerLink return X and Y unchanged, so the new record holds
                // plain offsets from the page's top-left.
                _facsimle.HorizontalAlignment = HorizontalAlignment.Left;
                _facsimle.VerticalAlignment = VerticalAlignment.Top;
                var corner = RestoreFacsimileCornerLink(_facsimle, _pageSize, image, X, Y);
                // The Y coordinate precedes X in this constructor's argument list. The id,
                // position id, angle and image source are copied from the stored facsimile, and
                // the scale is the current one.
                Facsimile.Facsimile facsimile = new Facsimile.Facsimile(_facsimle.Id, corner.Y, corner.X,
                                            _facsimle.PositionId, _scale, _facsimle.Angle, _facsimle.ImageSource,
                                            _facsimle.VerticalAlignment, _facsimle.HorizontalAlignment);
                FacsimileChaged.Invoke(this, new FacsimileChangedEventArgs(facsimile));
            }
        }

        /// <summary>
        /// Puts the left-top handle at X, Y and the other three at X, Y plus the rotated corner
        /// offsets of the thumb's actual size, then resets the cursor from its resize shape.
        /// </summary>
        private void RestoreResizePoints()
        {
            var previewImage = (Image)facsimileThumb.Template.FindName("imageSource", facsimileThumb);
            if (previewImage == null)
            {
                return;
            }

            XLeftTopPoint = X;
            YLeftTopPoint = Y;

            var facsimilePoints = GetFacsimilePoints(facsimileThumb.ActualWidth, facsimileThumb.ActualHeight);

            XLeftBottomPoint = X + facsimilePoints.LeftBottom.X;
            YLeftBottomPoint = Y + facsimilePoints.LeftBottom.Y;

            XRightTopPoint = X + facsimilePoints.RightTop.X;
            YRightTopPoint = Y + facsimilePoints.RightTop.Y;

            XRightBottomPoint = X + facsimilePoints.RightBottom.X;
            YRightBottomPoint = Y + facsimilePoints.RightBottom.Y;

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Rotates the image's corners through the thumb's render transform, pulling the right and
        /// bottom ones in by PointSize so a handle fits inside. Unrotated, width 100, height 50 and
        /// PointSize 10 give left-bottom (0, 40), right-top (90, 0) and right-bottom (90, 40). p4
        /// is passed as RightTop and p3 as RightBottom.
        /// </summary>
        private FacsimilePoints GetFacsimilePoints(double width, double height)
        {
            var p1 = facsimileThumb.RenderTransform.Transform(new Point(0, 0));
            var p2 = facsimileThumb.RenderTransform.Transform(new Point(0, height - PointSize));
            var p3 = facsimileThumb.RenderTransform.Transform(new Point(width - PointSize, height - PointSize));
            var p4 = facsimileThumb.RenderTransform.Transform(new Point(width - PointSize, 0));
            return new FacsimilePoints(p1, p2, p4, p3);
        }

        /// <summary>
        /// True when value plus change stays within 0 to the page width inclusive; e.g. 795 + 10 on
        /// an 800-wide page is refused.
        /// </summary>
        private bool CanMoveOnX(double value, double horizontalChange)
        {
            var xValue = value + horizontalChange;

            if (xValue > _pageSize.Width) return false;

            if (xValue < 0) return false;
            return true;
        }

        /// <summary>
        /// Vertical counterpart of CanMoveOnX, checked against the page height.
        /// </summary>
        private bool CanMoveOnY(double value, double verticalChange)
        {
            var yValue = value + verticalChange;

            if (yValue > _pageSize.Height) return false;

            if (yValue < 0) return false;
            return true;
        }

        /// <summary>
        /// Resizes from the left-top handle so the right-bottom corner stays fixed. Only the
        /// horizontal change counts: with 200 × 100 (aspect 2) and a change of -10, the new size is
        /// 210 × 105. A side under 15, or a handle pushed off the page, rejects the step and leaves
        /// everything unchanged.
        /// </summary>
        private void LeftTopPointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            Cursor = Cursors.SizeNWSE;
            var dx = ImageWidth;
            var dy = ImageHeight;

            dx -= e.HorizontalChange;

            dy -= e.HorizontalChange / _aspect;

            if (dy < 15 || dx < 15)
            {
                return;
            }

            if (!CanMoveOnX(XLeftTopPoint, e.HorizontalChange)
                || !CanMoveOnY(YLeftTopPoint, e.VerticalChange))
            {
                return;
            }

            ImageWidth = dx;
            ImageHeight = dy;

            double angle = Math.PI * _rotationAngle / 180;

            var offset = AdornerHelper.GetOffset(e, angle);

            // X and Y shift in proportion to each other so the opposite corner stays put, and the
            // handles on the moved edges shift with them.
            X += offset.X;
            Y += offset.X / _aspect;

            XLeftTopPoint += offset.X;
            YLeftTopPoint += offset.Y;
            YRightTopPoint += offset.X / _aspect;
            XLeftBottomPoint += offset.X;

            // Scale is recomputed against the baseline after every accepted step.
            _scale = new Point(ImageWidth / _widthStandart, ImageHeight / _heightStandart);
        }

        /// <summary>
        /// Resizes from the right-top handle using only the vertical change, with the bottom edge
        /// anchored: aspect 2 and a change of -5 grow the height by 5 and the width by 10. Y moves
        /// with the handle, and the right-bottom handle moves out by the width gain.
        /// </summary>
        private void RightTopPointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            Cursor = Cursors.SizeNESW;
            var dx = ImageWidth;
            var dy = ImageHeight;

            dx -= e.VerticalChange * _aspect;

            dy -= e.VerticalChange;

            if (dy < 15 || dx < 15)
            {
                return;
            }

            if (!CanMoveOnX(XRightTopPoint, e.HorizontalChange)
                || !CanMoveOnY(YRightTopPoint, e.VerticalChange))
            {
                return;
            }

            ImageWidth = dx;
            ImageHeight = dy;

            double angle = Math.PI * _rotationAngle / 180;

            var offset = AdornerHelper.GetOffset(e, angle);

            XRightTopPoint += offset.X;
            YRightTopPoint += offset.Y;
            Y += offset.Y;
            YLeftTopPoint += offset.Y;
            XRightBottomPoint -= offset.Y * _aspect;

            _scale = new Point(ImageWidth / _widthStandart, ImageHeight / _heightStandart);
        }

        /// <summary>
        /// Resizes from the left-bottom handle using only the vertical change. Dragging down grows
        /// the image, and X moves left by the width gain so the right edge stays. Aspect 2 and a
        /// change of 5 add 5 to the height and 10 to the width.
        /// </summary>
        private void LeftBottomPointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            Cursor = Cursors.SizeNESW;
            var dx = ImageWidth;
            var dy = ImageHeight;

            dx += e.VerticalChange * _aspect;

            dy += e.VerticalChange;

            if (dy < 15 || dx < 15)
            {
                return;
            }

            if (!CanMoveOnX(XLeftBottomPoint, e.HorizontalChange)
                || !CanMoveOnY(YLeftBottomPoint, e.VerticalChange))
            {
                return;
            }

            ImageWidth = dx;
            ImageHeight = dy;

            double angle = Math.PI * _rotationAngle / 180;

            var offset = AdornerHelper.GetOffset(e, angle);

            XLeftBottomPoint += offset.X;
            YLeftBottomPoint += offset.Y;
            X -= offset.Y * _aspect;
            YRightBottomPoint += offset.Y;
            XLeftTopPoint -= offset.Y * _aspect;

            _scale = new Point(ImageWidth / _widthStandart, ImageHeight / _heightStandart);
        }

        /// <summary>
        /// Resizes from the right-bottom handle using only the horizontal change. X and Y are
        /// untouched, so the top-left corner is the anchor. Aspect 2 and a change of 10 add 10 to
        /// the width and 5 to the height.
        /// </summary>
        private void RightBottomPointOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            Cursor = Cursors.SizeNWSE;
            var dx = ImageWidth;
            var dy = ImageHeight;

            dx += e.HorizontalChange;

            dy += e.HorizontalChange / _aspect;

            if (dy < 15 || dx < 15)
            {
                return;
            }

            if (!CanMoveOnX(XRightBottomPoint, e.HorizontalChange)
                || !CanMoveOnY(YRightBottomPoint, e.VerticalChange))
            {
                return;
            }

            ImageWidth = dx;
            ImageHeight = dy;

            double angle = Math.PI * _rotationAngle / 180;

            var offset = AdornerHelper.GetOffset(e, angle);

            XRightBottomPoint += offset.X;
            YRightBottomPoint += offset.Y;
            XRightTopPoint += offset.X;
            YLeftBottomPoint += offset.X / _aspect;

            _scale = new Point(ImageWidth / _widthStandart, ImageHeight / _heightStandart);
        }
    }
}
