/*
 * Event data for a graphic layer load, holding either the loaded elements or the exception that
 * stopped loading. Each constructor sets one of them and leaves the other null.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public class GraphicLayerLoadedEventArgs : EventArgs
    {
        public IList<GraphicLayerElement> GraphicLayerElements
        {
            get; private set;
        }

        public Exception Exception { get; private set; }
        

        public GraphicLayerLoadedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public GraphicLayerLoadedEventArgs(IList<GraphicLayerElement> graphicLayerElements)
        {
            GraphicLayerElements = graphicLayerElements;
        }
    }
}
