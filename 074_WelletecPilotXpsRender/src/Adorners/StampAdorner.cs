/*
 * Shows a PDF stamp annotation as a transparent, draggable box over a document page and reports
 * moves and deletions to a listener. The annotation's position and size are stored in the units of
 * the annotation rectangle. Each layout converts them with STextToDpi and scales them by the zoom
 * percentage, so the on-screen box is always derived from the stored values. Dragging keeps the
 * box inside the page's rendered size. When a drag with a net change ends and the user can edit,
 * the screen position is converted back and sent to the listener. Zoom changes recompute the box
 * from the stored values, and Dispose unhooks the thumb's handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.XpsRender.PdfStamps;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Standard;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Welletec.Pilot.XpsRender.Adorners
{
	public class StampAdorner : Adorner, IDisposable
	{
		/// <summary>
		/// Zoom as a percentage: 100 means factor 1, and 150 draws each DPI-converted unit 1.5
		/// times as large.
		/// </summary>
		private double _currentZoom;
		private readonly DocumentPageView _pageView;
		private readonly IAccessChecker _accessChecker;
		private readonly IPdfStampPositionListener _positionListener;
		private Thumb _thumb;
		private Rectangle _rectangle;
		/// <summary>
		/// Kept in annotation-rectangle units rather than screen pixels; dragging never changes the
		/// size.
		/// </summary>
		private Size _originalPdfAnnotSize;
		/// <summary>
		/// Replaced at the end of each drag that moves the box. A negative starting coordinate is
		/// drawn at 0 but stays negative here until a drag replaces it.
		/// </summary>
		private Point _originalPdfAnnotPosition;

		/// <summary>
		/// Set when a drag starts and cleared when it ends, so the hover handlers leave the cursor
		/// and outline alone during a drag.
		/// </summary>
		private bool _isDragging;
		public StampAdorner(IPdfStampPositionListener stampsPositionListener, IAccessChecker accessChecker, double currentZoom, DocumentPageView pageView, PdfAnnotation pdfAnnotation) : base(pageView)
		{
			Id = pdfAnnotation.Id;
			_pageView = pageView;
			PageNumber = pageView.PageNumber;
			_positionListener = stampsPositionListener;
			_accessChecker = accessChecker;
			_currentZoom = currentZoom;

			_originalPdfAnnotPosition = new Point(pdfAnnotation.Rectangle.X0, pdfAnnotation.Rectangle.Y0);
			_originalPdfAnnotSize = new Size(pdfAnnotation.Rectangle.Width, pdfAnnotation.Rectangle.Height);
			// Must run after _currentZoom is assigned, because the initial box size and position
			// are scaled by it.
			InitStamp(pdfAnnotation);

			UseLayoutRounding = false;
			SnapsToDevicePixels = true;
			RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
		}

		public string Id { get; }

		public int PageNumber { get; }
		
		/// <summary>
		/// Built from the stored position and size, so after a drag it carries the new position;
		/// the manager uses it to recreate the adorner.
		/// </summary>
		public FZRectangle GetCurrentStampRectangle()
		{
			return new FZRectangle(_originalPdfAnnotPosition.X, _originalPdfAnnotPosition.Y, _originalPdfAnnotPosition.X + _originalPdfAnnotSize.Width, _originalPdfAnnotPosition.Y + _originalPdfAnnotSize.Height);
		}
		
		private void InitStamp(PdfAnnotation annot)
		{
			var fzRect = annot.Rectangle;
			// Example: zoom 200 gives 2.0, so a width that STextToDpi turns into 50 is drawn 100
			// pixels wide.
			var koeff = _currentZoom / 100.0;
			var width = fzRect.Width.STextToDpi()*koeff;
			var height = fzRect.Height.STextToDpi() * koeff;
			var size = new Size(width, height);
			var positionX = fzRect.X0.STextToDpi() * koeff;
			var positionY = fzRect.Y0.STextToDpi() * koeff;
			// Only the on-screen box is clamped to the page's top-left corner; the stored position
			// keeps its original value.
			if (positionX < 0)
			{
				positionX = 0;
			}

			if (positionY < 0)
			{
				positionY = 0;
			}

			var position = new Point(positionX, positionY);
			var zero = new Rect(position, size);
            _thumb = new Thumb
			{
				Width = zero.Width,
				Height = zero.Height,
				Template = CreateThumbTemplate(),
				Background = Brushes.Transparent,
				UseLayoutRounding = false,
				SnapsToDevicePixels = true
			};

			// The Delete item calls DeleteStamp, which only forwards the page number and id to the
			// listener.
			var contextMenu = new ContextMenu();
			_thumb.ContextMenu = contextMenu;
			new ContextMenuBuilder(contextMenu.Items)
				.AddItem("miDelete")
				.WithHeader(Welletec.Pilot.VisualElements.Properties.Resources.DeleteString)
				.WithCommand(new DelegateCommand(DeleteStamp))
				.WithIcon(Icons.Instance.RecycleBinIcon);
			// The annotation id also serves as the automation id, replaced by an empty string when
			// it is null.
			_thumb.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, annot.Id ?? "");
			_thumb.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, "stampAdorner");

			_rectangle = new Rectangle
			{
				Width = zero.Width,
				Height = zero.Height,
				Stroke = Brushes.Transparent,
				StrokeThickness = 1,
				RadiusX = 3,
				RadiusY = 3,
				Fill = Brushes.Transparent,
				UseLayoutRounding = false,
				SnapsToDevicePixels = true
			};
			

			// Canvas.Left and Canvas.Top only store coordinates here, because the adorner is not a
			// Canvas; ArrangeOverride reads them back to place the children.
			Canvas.SetLeft(_thumb, zero.X);
			Canvas.SetTop(_thumb, zero.Y);

			Canvas.SetLeft(_rectangle, zero.X);
			Canvas.SetTop(_rectangle, zero.Y);

			_thumb.DragDelta += Thumb_DragDelta;
			_thumb.DragStarted += Thumb_DragStarted;
			_thumb.DragCompleted += Thumb_DragCompleted;
			_thumb.MouseEnter += Thumb_MouseEnter;
			_thumb.MouseLeave += Thumb_MouseLeave;
			
			// Creating the collection with this adorner as its owner attaches both shapes as
			// visual children.
			var collection = new VisualCollection(this) {_rectangle, _thumb};
		}

		/// <summary>
		/// Fixed at two to match GetVisualChild. Index 0 is the rectangle and any other index is
		/// the thumb, so the thumb is drawn last, over the outline.
		/// </summary>
		protected override int VisualChildrenCount => 2;

		protected override Visual GetVisualChild(int index)
		{
			if (index == 0)
			{
				return _rectangle;
			}

			return _thumb;
		}

		/// <summary>
		/// A transparent fill, unlike no fill, is hit-testable, so the whole thumb area takes the
		/// mouse while drawing nothing visible.
		/// </summary>
		private static ControlTemplate CreateThumbTemplate()
		{
			var factory = new FrameworkElementFactory(typeof(Rectangle));
			factory.SetValue(Shape.FillProperty, Brushes.Transparent);
			return new ControlTemplate(typeof(Thumb))
			{
				VisualTree = factory
			};
		}
		
		/// <summary>
		/// Both children are placed at the thumb's stored left and top, so the outline always
		/// follows the thumb even though its own Canvas values are also set.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			var left = Canvas.GetLeft(_thumb);
			var top = Canvas.GetTop(_thumb);
			var location = new Point(left, top);
			_thumb.Arrange(new Rect(location, new Size(_thumb.Width, _thumb.Height)));
			_rectangle.Arrange(new Rect(location, new Size(_rectangle.Width, _rectangle.Height)));
			return finalSize;
		}
		
		private void Thumb_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The move cursor and dashed orange outline appear only for users who can edit, and
			// never during a drag.
			if (_isDragging || !_accessChecker.CanEdit())
			{
				return;
			}

			_thumb.Cursor = System.Windows.Input.Cursors.SizeAll;
			_rectangle.Stroke = Brushes.Orange;
			_rectangle.StrokeDashArray = new DoubleCollection {4};
		}

		private void Thumb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (_isDragging || !_accessChecker.CanEdit())
			{
				return;
			}
			// Only the stroke is cleared; the dash pattern stays set for the next hover.
			_thumb.Cursor = System.Windows.Input.Cursors.Arrow;
			_rectangle.Stroke = Brushes.Transparent;
		}

		private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			if (!_accessChecker.CanEdit())
			{
				return;
			}
			_isDragging = true;
		}
		
		/// <summary>
		/// Moves both shapes by the drag delta, keeps the box inside the page's rendered size, and
		/// then requests a new arrange so the change shows.
		/// </summary>
		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (!_accessChecker.CanEdit())
			{
				return;
			}

			var thumb = sender as Thumb;
			if (thumb == null)
			{
				return;
			}

			var pageViewSize = _pageView.RenderSize;

			// Example: with page height 800 and stamp height 100, a top of 750 becomes 700 and a
			// top of -5 becomes 0.
			if (e.VerticalChange != 0)
			{
				var top = Canvas.GetTop(thumb) + e.VerticalChange;
				// A top between zero and page height minus stamp height is taken as is; anything
				// below zero snaps to 0, and everything else snaps to the far edge.
				if (top < pageViewSize.Height - thumb.Height && top >= 0)
				{
					Canvas.SetTop(_thumb, top);
					Canvas.SetTop(_rectangle, top);
				}
				else if (top < 0)
				{
					Canvas.SetTop(_thumb, 0);
					Canvas.SetTop(_rectangle, 0);
				}
				else
				{
					Canvas.SetTop(_thumb, pageViewSize.Height - thumb.Height);
					Canvas.SetTop(_rectangle, pageViewSize.Height - thumb.Height);
				}
			}

			if (e.HorizontalChange != 0)
			{
				var left = Canvas.GetLeft(thumb) + e.HorizontalChange;
				// The horizontal axis uses the same rule. With page width 600 and stamp width 150,
				// a left of 500 becomes 450.
				if (left < pageViewSize.Width - thumb.Width && left >= 0)
				{
					Canvas.SetLeft(_thumb, left);
					Canvas.SetLeft(_rectangle, left);
				}
				else if (left < 0)
				{
					Canvas.SetLeft(_thumb, 0);
					Canvas.SetLeft(_rectangle, 0);
				}
				else
				{
					Canvas.SetLeft(_thumb, pageViewSize.Width - thumb.Width);
					Canvas.SetLeft(_rectangle, pageViewSize.Width - thumb.Width);
				}
			}

			InvalidateArrange();
		}

		private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			if (!_accessChecker.CanEdit())
			{
				return;
			}
			
			_isDragging = false;
			// A drag with no net movement leaves the stored position and the listener untouched.
			if (e.HorizontalChange == 0.0 && e.VerticalChange == 0.0)
			{
				return;
			}
			
			UpdateOriginalPdfPosition();
		}

		/// <summary>
		/// Reverses InitStamp's mapping: it divides by the zoom factor and then applies DpiToSText.
		/// Example at zoom 150: a left of 300 pixels becomes 200 before conversion.
		/// </summary>
		private void UpdateOriginalPdfPosition()
		{
			var koeff = _currentZoom / 100.0;
			var newLeft = Canvas.GetLeft(_thumb) / koeff;
			var newTop = Canvas.GetTop(_thumb) / koeff;
			
			float sTextX = DpiHelper.DpiToSText((float)newLeft);
			float sTextY = DpiHelper.DpiToSText((float)newTop);

			_originalPdfAnnotPosition = new Point(sTextX, sTextY);
			
			_positionListener.OnStampPositionChanged(PageNumber, Id, _originalPdfAnnotPosition.X, _originalPdfAnnotPosition.Y);
		}
		
		/// <summary>
		/// The adorner does not remove itself here; only the listener is told.
		/// </summary>
		private void DeleteStamp()
		{
			_positionListener.OnStampDeleted(PageNumber, Id);
		}
		
		/// <summary>
		/// Rebuilds the box from the stored position and size at the new zoom, clamping negative
		/// coordinates to 0 as InitStamp does.
		/// </summary>
		private void UpdateSizeAndPositionOnZoom()
		{
			var koeff = _currentZoom / 100.0;
			var positionX = ((float)_originalPdfAnnotPosition.X).STextToDpi() * koeff;
			var positionY = ((float)_originalPdfAnnotPosition.Y).STextToDpi() * koeff;
			if (positionX < 0)
			{
				positionX = 0;
			}

			if (positionY < 0)
			{
				positionY = 0;
			}

			var width = ((float)_originalPdfAnnotSize.Width).STextToDpi()*koeff;
			var height = ((float)_originalPdfAnnotSize.Height).STextToDpi() * koeff;
			_thumb.Width = width;
			_thumb.Height = height;
			_rectangle.Width = width;
			_rectangle.Height = height;
			Canvas.SetLeft(_thumb, positionX);
			Canvas.SetTop(_thumb, positionY);
			Canvas.SetLeft(_rectangle, positionX);
			Canvas.SetTop(_rectangle, positionY);
			InvalidateArrange();
		}

		public void OnZoomChanged(ZoomChangedDirectionWatcherEventArgs args)
		{
			_currentZoom = args.ZoomValue;
			UpdateSizeAndPositionOnZoom();
		}
		/// <summary>
		/// Only the thumb handlers are detached; StampAdornerManager removes the adorner from its
		/// layer separately.
		/// </summary>
		public void Dispose()
		{
			_thumb.DragDelta -= Thumb_DragDelta;
			_thumb.DragStarted -= Thumb_DragStarted;
			_thumb.DragCompleted -= Thumb_DragCompleted;
			_thumb.MouseEnter -= Thumb_MouseEnter;
			_thumb.MouseLeave -= Thumb_MouseLeave;
		}
	}
}
