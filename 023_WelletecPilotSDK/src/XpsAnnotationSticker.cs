using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Base of the stickers add-ins place on an XPS page: it spans the page view and scales its
    /// content from page units to the view (the derived sticker's scale transform), while the
    /// element the sticker names keeps its own size on screen at any zoom.
    /// </summary>
    public abstract class XpsAnnotationSticker : UserControl
    {
        private readonly Size _pageSize;

        protected XpsAnnotationSticker(Size pageSize)
        {
            _pageSize = pageSize;
            SizeChanged += OnSizeChanged;
        }

        protected abstract UIElement GetElementToTransform();

        protected abstract ScaleTransform GetScaleTransform();

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_pageSize.Width <= 0 || _pageSize.Height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            var scaleX = ActualWidth / _pageSize.Width;
            var scaleY = ActualHeight / _pageSize.Height;
            var scaleTransform = GetScaleTransform();
            if (scaleTransform != null)
            {
                scaleTransform.ScaleX = scaleX;
                scaleTransform.ScaleY = scaleY;
            }

            var element = GetElementToTransform();
            if (element != null)
            {
                element.RenderTransformOrigin = new Point(0.5, 0.5);
                element.RenderTransform = new ScaleTransform(1 / scaleX, 1 / scaleY);
            }
        }
    }
}
