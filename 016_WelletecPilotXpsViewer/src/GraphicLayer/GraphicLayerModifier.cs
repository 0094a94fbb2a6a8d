/*
 * Forwards graphic layer element saves to the injected file saver, raising
 * WasChangedGraphicLayersElement first; Apply returns false.
 */
using System;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.XpsViewer.GraphicLayer
{
    class GraphicLayerModifier : IGraphicLayerModifier
    {

        private readonly IFileSaver _fileSaver;

        public GraphicLayerModifier(IFileSaver fileSaver)
        {
            _fileSaver = fileSaver;
        }

        public event EventHandler WasChangedGraphicLayersElement;
        public void SaveGraphicLayerElement(GraphicLayerElement element)
        {
            // The event fires before the save, so listeners are notified even if the save then
            // throws.
            WasChangedGraphicLayersElement?.Invoke( this, EventArgs.Empty );
            _fileSaver.SaveGraphicLayerElement(element);
        }
        public bool Apply(object builder)
        {
            return false;
        }
        public void DeleteGraphicLayerElement(GraphicLayerElement element)
        {

        }
    }
}
