/*
 * Carries the result of loading graphic layer elements to event handlers, holding either the
 * loaded list or the failure, since each constructor sets only one property.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public class GraphicLayerElementLoadedEventArgs : EventArgs
    {
        public IList<GraphicLayerElement> GraphicLayerElements { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>
        /// Leaves GraphicLayerElements null, so handlers should check Exception before reading the
        /// list.
        /// </summary>
        public GraphicLayerElementLoadedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public GraphicLayerElementLoadedEventArgs(IList<GraphicLayerElement> graphicLayerElements)
        {
            GraphicLayerElements = graphicLayerElements;
        }
    }
}
