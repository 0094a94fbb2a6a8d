/*
 * Event data carrying the graphic layer element that changed. The element is set once in the
 * constructor.
 */
using System;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public class GraphicLayerElementChangedEventArgs : EventArgs
    {
        public GraphicLayerElement GraphicLayerElement { get; private set; }

        public GraphicLayerElementChangedEventArgs(GraphicLayerElement graphicLayerElement)
        {
            GraphicLayerElement = graphicLayerElement;
        }
    }
}
