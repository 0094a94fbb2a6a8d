/*
 * Turns a stream tagged with a content type into a WPF element for display, while keeping the
 * stream reachable through GetStream.
 */
using System.IO;
using System.Windows;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public interface IGraphicElementContentFactory
    {
        IGraphicLayerElementContent MakeContent(string contentType, Stream stream);
    }

    public interface IGraphicLayerElementContent
    {
        FrameworkElement Element { get; }
        Stream GetStream();
    }
}
