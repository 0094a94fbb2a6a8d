using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    /// <summary>
    /// Makes a graphic layer element's content from its stored stream, the form the contents'
    /// GetStream writes: XAML text for GraphicLayerElementConstants.XAML, an encoded image for
    /// BITMAP (the image keeps the stream as its source, which RasterGraphicLayerElementContent
    /// hands back). Both are built on the dispatcher thread, where the elements live; another
    /// content type gives no content.
    /// </summary>
    public class GraphicElementContentFactory : IGraphicElementContentFactory
    {
        private readonly IContextThreadDispatcher _dispatcher;

        public GraphicElementContentFactory(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IGraphicLayerElementContent MakeContent(string contentType, Stream stream)
        {
            if (contentType == GraphicLayerElementConstants.XAML)
            {
                FrameworkElement element = null;
                _dispatcher.Invoke(() => element = (FrameworkElement)XamlReader.Load(stream));
                return new XamlGraphicLayerElementContent(element, _dispatcher);
            }

            if (contentType == GraphicLayerElementConstants.BITMAP)
            {
                BitmapImage bitmap = null;
                _dispatcher.Invoke(() =>
                {
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                });
                return new RasterGraphicLayerElementContent(bitmap, _dispatcher);
            }

            return null;
        }
    }
}
