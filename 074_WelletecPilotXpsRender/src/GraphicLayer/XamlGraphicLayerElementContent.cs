/*
 * Holds a XAML-based graphic layer element and serialises it on demand. GetStream saves the
 * element as a XAML string on the dispatcher thread. It then writes the string into a new memory
 * stream, rewound to position 0 for the caller to read.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public class XamlGraphicLayerElementContent : IGraphicLayerElementContent
    {
        private readonly IContextThreadDispatcher _dispatcher;
        public FrameworkElement Element { get; private set; }

        public XamlGraphicLayerElementContent(FrameworkElement uiElement, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            Element = uiElement;
        }

        public Stream GetStream()
        {
            var stringRepresentation = "";
            _dispatcher.Invoke(() =>
            {
                stringRepresentation = XamlWriter.Save(Element);
            });

            var ms = new MemoryStream();
            // The writer is flushed rather than disposed, because disposing a StreamWriter also
            // closes the MemoryStream being returned.
            var writer = new StreamWriter(ms);
            writer.Write(stringRepresentation);
            writer.Flush();
            ms.Position = 0;
            return ms;
        }
    }
}
