/*
 * Saves and deletes graphic layer elements and exposes a change event. Apply takes an untyped
 * builder and reports its outcome as a bool.
 */
using System;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public interface IGraphicLayerModifier
    {
        event EventHandler WasChangedGraphicLayersElement;
        void SaveGraphicLayerElement(GraphicLayerElement element);
        bool Apply(object builder);
        void DeleteGraphicLayerElement(GraphicLayerElement element);
    }
}
