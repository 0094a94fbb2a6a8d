using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Welletec.Pilot.XpsRender.Adorners
{
    /// <summary>
    /// The dashed frame around the red-pencil figures selected together on a page (page units).
    /// When it may handle drags, dragging inside the frame reports DragDelta and, on release,
    /// PositioningComplete, so the figures move as one. It takes the keyboard focus; losing it
    /// ends the group selection.
    /// </summary>
    public class RedPencilBoundControl : Canvas
    {
        private readonly Size _pageSize;
        private readonly Rectangle _frame = new Rectangle
        {
            Stroke = Brushes.Gray,
            StrokeThickness = 1,
            StrokeDashArray = new DoubleCollection { 4, 2 },
            IsHitTestVisible = false
        };
        private readonly Thumb _thumb = new Thumb { Opacity = 0, Cursor = Cursors.SizeAll };

        public RedPencilBoundControl(Size pageSize, bool canHandleThumbDrag)
        {
            _pageSize = pageSize;
            Focusable = true;
            FocusVisualStyle = null;
            Children.Add(_frame);
            if (canHandleThumbDrag)
            {
                _thumb.DragDelta += (s, e) => DragDelta?.Invoke(this, e);
                _thumb.DragCompleted += (s, e) => PositioningComplete?.Invoke(this, e);
                Children.Add(_thumb);
            }
            Loaded += (s, e) => SetFocusBack();
        }

        public event DragDeltaEventHandler DragDelta;
        public event DragCompletedEventHandler PositioningComplete;

        /// <summary>
        /// Takes the keyboard focus again (after a figure of the group took it), so a click
        /// elsewhere still ends the selection.
        /// </summary>
        public void SetFocusBack()
        {
            Focus();
            Keyboard.Focus(this);
        }

        /// <summary>
        /// Puts the frame (and the drag area) around the given bounds, kept on the page.
        /// </summary>
        public void RedrawPath(Rect bounds)
        {
            var page = new Rect(_pageSize);
            bounds.Intersect(page);
            if (bounds.IsEmpty)
                return;
            foreach (var element in new FrameworkElement[] { _frame, _thumb })
            {
                SetLeft(element, bounds.Left);
                SetTop(element, bounds.Top);
                element.Width = bounds.Width;
                element.Height = bounds.Height;
            }
        }
    }
}
