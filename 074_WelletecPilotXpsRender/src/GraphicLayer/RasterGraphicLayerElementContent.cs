/*
 * Wraps a bitmap in a WPF Image for the graphic layer and can return the bitmap's source stream
 * for saving. The constructor and GetStream do their WPF work through the context thread
 * dispatcher. SetBitmap replaces the element on the calling thread and gives it no explicit size.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Tools;
using ImageSource = System.Windows.Media.ImageSource;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public class RasterGraphicLayerElementContent : IGraphicLayerElementContent
    {
        private readonly IContextThreadDispatcher _dispatcher;
        public FrameworkElement Element { get; private set; }

        public RasterGraphicLayerElementContent(ImageSource bitmap, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _dispatcher.Invoke(() =>
            {
                // The Image is sized to the bitmap's own width and height.
                var image = new Image { Source = bitmap, Width = bitmap.Width, Height = bitmap.Height };
                Element = image;
            });
        }

        public void SetBitmap(ImageSource bitmap)
        {
            var image = new Image { Source = bitmap };
            Element = image;
        }

        public Stream GetStream()
        {
            Stream stream = null;
            _dispatcher.Invoke(() =>
            {
                var image = Element as Image;
                var bitmapImage = image.Source as System.Windows.Media.Imaging.BitmapImage;
                // This works only when the source is a BitmapImage loaded from a stream. It
                // returns that same stream, rewound to position 0, not a copy.
                stream = bitmapImage.StreamSource;
                stream.Position = 0;
            });
            return stream;
        }
    }
}
