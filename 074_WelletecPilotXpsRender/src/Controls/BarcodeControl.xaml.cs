/*
 * Hosts a barcode path and/or its caption text block, parsed from a barcode description, inside a
 * draggable thumb on a page canvas. The constructor gives both elements a defined canvas offset,
 * and the Loaded handler inserts them into the thumb template, turns alignment-relative offsets
 * into absolute ones and applies the rotation and scale. X and Y are then bound one way to the
 * active element's canvas position. Their coercion rotates and scales the element's box to check
 * its corners against the page size. Drags change X and Y only while editing is allowed, and a
 * finished drag raises PositioningComplete. Moving is switched off once the preview model starts
 * saving changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Controls
{
    /// <summary>
    /// Interaction logic for BarcodeControl.xaml
    /// </summary>
	public partial class BarcodeControl : INotifyPropertyChanged
	{
	    /// <summary>
	    /// Parsed barcode geometry; null when the description yields only text.
	    /// </summary>
	    private readonly System.Windows.Shapes.Path _barcode;
        private readonly System.Windows.Controls.TextBlock _text;
	    private readonly HorizontalAlignment _horizontalAlignment;
	    private readonly VerticalAlignment _verticalAlignment;
	    private readonly double _rotateAngle;
	    private readonly double _scale;

        private bool _canMove;
        /// <summary>
        /// Set by the first PositionUiElement call so that alignment is converted to absolute
        /// offsets only once.
        /// </summary>
        private bool _isAligned;
	    private readonly Size _pageSize;

        /// <summary>
        /// Element whose canvas position drives X and Y: the barcode path when present, otherwise
        /// the caption.
        /// </summary>
        private FrameworkElement _activeElement => _barcode ?? (FrameworkElement)_text;

        /// <summary>
        /// Rejects a null preview model, a non-positive page size or a description XpsTools cannot
        /// parse, all before InitializeComponent runs.
        /// </summary>
        public BarcodeControl(Size pageSize, string barcodeDescription, IPreviewModel previewModel, bool canUserEdit)
        {
            _ = previewModel ?? throw new ArgumentNullException(nameof(previewModel));
            if (pageSize.Width <= 0 || pageSize.Height <= 0) throw new ArgumentException("Incorrect PageSize",nameof(pageSize));
            var barcode = XpsTools.GetBarcode(barcodeDescription) ?? throw new ArgumentException("Not valid barcode description");

            InitializeComponent();

            _barcode = barcode.Barcode;
	        _canMove = canUserEdit;
	        _text = barcode.TextBlock;
	        _pageSize = pageSize;
	        _rotateAngle = barcode.Angle;
            _scale = barcode.Scale;
	        IsFloating = barcode.IsFloating;
            var oldLeft = Canvas.GetLeft(_activeElement);
            var oldTop = Canvas.GetTop(_activeElement);
            _horizontalAlignment = barcode.HorizontalAlignment;
            _verticalAlignment = barcode.VerticalAlignment;

            // An unset Canvas.Left reads as NaN, which would poison the coercion arithmetic and
            // the alignment sums, so both elements start at 0.
            if (double.IsNaN(oldLeft))
            {
                if (_text != null)
                {
                    Canvas.SetLeft(_text, 0);
                }
                if (_barcode != null)
                {
                    Canvas.SetLeft(_barcode, 0);
                }
                
            }

            if (double.IsNaN(oldTop))
            {
                if (_text != null)
                {
                    Canvas.SetTop(_text, 0);
                }

                if (_barcode != null)
                {
                    Canvas.SetTop(_barcode, 0);
                }
            }

            PreviewModel = previewModel;
            // Create or edit render types disable dragging even when the caller allows user
            // editing.
            if (PreviewModel.RenderType.IsCreateOrEdit())
            {
                _canMove = false;
            }
            PreviewModel.SavingChanges += PreviewModel_SavingChanges;
		}

        /// <summary>
        /// The element's size feeds the coercion of X and Y, so both are coerced again whenever the
        /// rendered size changes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CoerceValue(XProperty);
            CoerceValue(YProperty);
        }

        public static readonly DependencyProperty XProperty = DependencyProperty.Register(nameof(X), typeof(double), typeof(BarcodeControl),
            new UIPropertyMetadata(0d) { CoerceValueCallback = CoerceXPropertyValue });

        public static readonly DependencyProperty YProperty = DependencyProperty.Register(nameof(Y), typeof(double), typeof(BarcodeControl),
            new UIPropertyMetadata(0d) { CoerceValueCallback = CoerceYPropertyValue });

        public static readonly DependencyProperty PreviewModelProperty =
            DependencyProperty.Register(nameof(PreviewModel), typeof(IPreviewModel), typeof(BarcodeControl), new UIPropertyMetadata(null));

	    public double X
	    {
            get => (double)GetValue(XProperty);
	        set => SetValue(XProperty, value);
	    }

        public double Y
	    {
            get => (double) GetValue(YProperty);
            set => SetValue(YProperty, value);
	    }

        public IPreviewModel PreviewModel
        {
            get => (IPreviewModel)GetValue(PreviewModelProperty);
            set => SetValue(PreviewModelProperty, value);
        }

        public bool IsFloating { get; private set; }

        /// <summary>
        /// Keeps the template's scaleTransform in step with the control's new size, relative to the
        /// page size.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdornerHelper.UpdateScaleTransform(e, _pageSize, scaleTransform);
        }

        /// <summary>
        /// Places the unrotated box at the proposed X and the current top, then rotates it by the
        /// stored angle and scales it, both about its top-left corner, so p1 never moves. The four
        /// resulting X values and the page width go to PositioningHelper.CheckFarestCoordinate,
        /// whose result becomes X. Example: angle 90, scale 1, box 100×20 at (10, 5) gives p3 (10,
        /// 105), p2 (−10, 5) and p4 (−10, 105), so the X values passed are 10, 10, −10, −10.
        /// </summary>
        private static object CoerceXPropertyValue(DependencyObject d, object baseValue)
	    {
	        var barcode = (BarcodeControl) d;
            var newX = (double) baseValue;
            var oldTop = Canvas.GetTop(barcode._activeElement);
            var realSize = GetRealSize(barcode);
            var p1 = new Point(newX, oldTop);
            var p2 = new Point(newX, oldTop + realSize.Height);
            var p3 = new Point(newX + realSize.Width, oldTop);
            var p4 = new Point(newX + realSize.Width, oldTop + realSize.Height);
            var transform = Matrix.Identity;
	        transform.RotateAtPrepend(barcode._rotateAngle, newX, oldTop);
            transform.ScaleAt(barcode._scale,barcode._scale,newX,oldTop);

	        p2 = transform.Transform(p2);
	        p3 = transform.Transform(p3);
	        p4 = transform.Transform(p4);

            return PositioningHelper.CheckFarestCoordinate(p1.X, p3.X,p4.X, p2.X, barcode._pageSize.Width);
	    }

	    /// <summary>
	    /// Mirror of the X coercion: the box sits at the current left and the proposed Y, and the Y
	    /// values of the transformed corners are checked against the page height.
	    /// </summary>
	    private static object CoerceYPropertyValue(DependencyObject d, object baseValue)
	    {
	        var barcode = (BarcodeControl)d;
	        var oldLeft = Canvas.GetLeft(barcode._activeElement);
	        var newY = (double)baseValue;

            var realSize = GetRealSize(barcode);
            var p1 = new Point(oldLeft, newY);
            var p2 = new Point(oldLeft, newY + realSize.Height);
	        var p3 = new Point(oldLeft + realSize.Width, newY);
	        var p4 = new Point(oldLeft + realSize.Width, newY + realSize.Height);
            var transform = Matrix.Identity;
            transform.RotateAtPrepend(barcode._rotateAngle, oldLeft, newY);
            transform.ScaleAt(barcode._scale, barcode._scale, oldLeft, newY);

	        p2 = transform.Transform(p2);
	        p3 = transform.Transform(p3);
	        p4 = transform.Transform(p4);

            return PositioningHelper.CheckFarestCoordinate(p1.Y, p3.Y, p4.Y, p2.Y, barcode._pageSize.Height);
	    }

        /// <summary>
        /// Height stacks the barcode and caption heights, while width comes from the active element
        /// alone. DesiredSize stays zero until an element is measured, so values taken before
        /// layout reflect an empty box.
        /// </summary>
        private static Size GetRealSize(BarcodeControl barcode)
        {
            double height = 0;
            if (barcode._barcode != null)
            {
                height += barcode._barcode.DesiredSize.Height;
            }

            if (barcode._text != null)
            {
                height += barcode._text.DesiredSize.Height;
            }

            return new Size(barcode._activeElement.DesiredSize.Width, height);            
        }

	    private void BarcodeThumbDragDelta(object sender, DragDeltaEventArgs e)
	    {
	        // Since && binds tighter than ||, this reads read-only, or (anchored and signed), or
	        // not movable. A floating barcode can therefore still move on a signed document.
	        if (PreviewModel.IsReadOnly || (!IsFloating && PreviewModel.SignatureViewModel.IsSigned || !CanMove))
	        {
	            return;
	        }


            // GetOffset takes the angle in radians, and the offset is multiplied by the scale
            // before X and Y are changed, which runs their coercion.
            var angle = Math.PI * _rotateAngle / 180;
            var delta = AdornerHelper.GetOffset(e, angle);

	        X += delta.X * _scale;
	        Y += delta.Y * _scale;


            e.Handled = true;
        }

	    private void BarcodeThumbDragCompleted(object sender, DragCompletedEventArgs e)
	    {
	        if (PreviewModel.IsReadOnly || (!IsFloating && PreviewModel.SignatureViewModel.IsSigned || !CanMove))
	        {
	            return;
	        }

	        // Clicks without real movement (under 0.001 on both axes) raise no position event.
	        if (Math.Abs(e.HorizontalChange) < 0.001 && Math.Abs(e.VerticalChange) < 0.001)
	        {
	            return;
	        }

	        PositionChangedInvoke(X, Y);
	    }

	    private void PositionChangedInvoke(double x, double y)
        {
            PositioningComplete?.Invoke(this,
                                        new PositionCompletedEventArgs
                                            {
                                                X = x,
                                                Y = y
                                            });
        }

        public event EventHandler<PositionCompletedEventArgs> PositioningComplete;

		/// <summary>
		/// Final X and Y of a completed drag, read after coercion.
		/// </summary>
		public class PositionCompletedEventArgs : EventArgs
		{
			public double X;
			public double Y;
		}

	    /// <summary>
	    /// Measuring against the page size makes DesiredSize valid. The offsets are then read as
	    /// relative to the stored alignment and converted to absolute ones. Example: page width
	    /// 800, element width 200, left 10 gives 310 for Center and 610 for Right. Once _isAligned
	    /// is set, later calls treat alignment as Left/Top and leave offsets as they are.
	    /// </summary>
	    private void PositionUiElement(FrameworkElement element)
	    {
	        element.Measure(_pageSize);
	        var oldLeft = Canvas.GetLeft(element);
	        var oldTop = Canvas.GetTop(element);
	        switch (_isAligned ? HorizontalAlignment.Left : _horizontalAlignment)
	        {
	            case HorizontalAlignment.Center:
	                oldLeft = (_pageSize.Width - element.DesiredSize.Width) / 2 + oldLeft;
	                break;
	            case HorizontalAlignment.Right:
	                oldLeft = _pageSize.Width + oldLeft - element.DesiredSize.Width;
	                break;
	        }
	        switch (_isAligned ? VerticalAlignment.Top : _verticalAlignment)
	        {
	            case VerticalAlignment.Center:
	                oldTop = (_pageSize.Height - element.DesiredSize.Height) / 2 + oldTop;
	                break;
	            case VerticalAlignment.Bottom:
	                oldTop = _pageSize.Height + oldTop - element.DesiredSize.Height;
	                break;
	        }

	        Canvas.SetLeft(element, oldLeft);
	        Canvas.SetTop(element, oldTop);
	        _isAligned = true;

	        // From here on X and Y follow the element's canvas position one way.
	        var binding = new Binding("(Canvas.Top)")
	        {
	            Source = element,
	            Mode = BindingMode.OneWay
	        };
	        SetBinding(YProperty, binding);

	        binding = new Binding("(Canvas.Left)")
	        {
	            Source = element,
	            Mode = BindingMode.OneWay
	        };
	        SetBinding(XProperty, binding);
	    }

		private void UserControlLoaded(object sender, RoutedEventArgs e)
		{
		    // Removing first keeps the handler from being attached twice, since the constructor
		    // subscribes and Unloaded unsubscribes before a later Loaded.
		    PreviewModel.SavingChanges -= PreviewModel_SavingChanges;
		    PreviewModel.SavingChanges += PreviewModel_SavingChanges;
			if (_barcode != null)
			{
				var placer = (Grid)barcodeThumb.Template.FindName("PART_BarcodeContainer", barcodeThumb);
			    // Without the template part nothing is placed, and the text, transforms and
			    // coercion below are skipped as well.
			    if (placer == null)
			    {
			        return;
			    }

                placer.Children.Add(_barcode);
                // Transparent but filled, and WPF hit-tests by fill rather than opacity, so the
                // whole bounding rectangle of the path takes mouse input, gaps between bars
                // included.
                var polygon = new Polygon
					{
						Fill = Brushes.Black,
						Points = new PointCollection(new[]
							                             {
								                             new Point(0, 0),
								                             _barcode.Data.Bounds.TopRight,
								                             _barcode.Data.Bounds.BottomRight,
								                             new Point(0, _barcode.Data.Bounds.Height)
							                             }),
						Opacity = 0.0
					};

				placer.Children.Add(polygon);
				PositionUiElement(_barcode);
			}

			if (_text != null)
			{
				var textPlacer = (Grid) barcodeThumb.Template.FindName("PART_TextContainer", barcodeThumb);
				textPlacer?.Children.Add(_text);
				// The caption is positioned separately only when there is no barcode, because X
				// and Y bind to a single element.
				if (_barcode == null)
				{
					PositionUiElement(_text);
				}				
			}

			// Rotation then scale, the same order the coercion callbacks use, so the checked
			// corners match what is drawn.
			var rotateTransform = new RotateTransform(_rotateAngle);
		    var scaleTransform = new ScaleTransform(_scale, _scale);

            var transformGroup = new TransformGroup();

            transformGroup.Children.Add(rotateTransform);
		    transformGroup.Children.Add(scaleTransform);
            barcodeThumb.RenderTransform = transformGroup;

            // Forces measure and arrange so DesiredSize is current before X and Y are coerced.
            UpdateLayout();
            CoerceValue(XProperty);
			CoerceValue(YProperty);
		}

		/// <summary>
		/// Clearing the template containers detaches the path and caption. WPF throws when an
		/// element that still has a parent is added to another panel, which the next Loaded would
		/// do.
		/// </summary>
		private void BarcodeControl_OnUnloaded(object sender, RoutedEventArgs e)
		{
		    var placer = (Grid)barcodeThumb.Template.FindName("PART_BarcodeContainer", barcodeThumb);
		    placer?.Children.Clear();

		    var textPlacer = (Grid)barcodeThumb.Template.FindName("PART_TextContainer", barcodeThumb);
		    textPlacer?.Children.Clear();

		    PreviewModel.SavingChanges -= PreviewModel_SavingChanges;
		}

        private void CopyTextClicked(object sender, RoutedEventArgs e)
        {
            if (_text != null)
            {
                // Copies only the caption; a barcode with no text block copies nothing.
                ClipboardHandler.SetText(_text.Text);
            }
        }

        private void BarcodeControl_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing on the barcode clears any annotation selection in the preview.
            PreviewModel.AnnotationViewModel.UnselectAllAnnotations();
        }

	    public bool CanMove
	    {
	        get { return _canMove; }
	    }

        /// <summary>
        /// Once saving begins, dragging is disabled for the rest of this control's life, and
        /// bindings on CanMove are told of the change.
        /// </summary>
        private void PreviewModel_SavingChanges(object sender, EventArgs e)
	    {
	        _canMove = false;
	        NotifyOfPropertyChange(nameof(CanMove));
	    }

	    public event PropertyChangedEventHandler PropertyChanged;

	    protected virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
	    {
	        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	    }
	}
}
