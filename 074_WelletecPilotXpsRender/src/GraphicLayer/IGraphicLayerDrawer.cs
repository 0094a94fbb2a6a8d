/*
 * Declares what a view does with graphic layer elements: draw a list or one, remove all or one,
 * set a modifier, and find an element's adorner by its id.
 */
namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public interface IGraphicLayerDrawer
    {
        void DrawGraphicLayerElements(System.Collections.Generic.IList<GraphicLayerElement> graphicLayerElements);

        void DrawGraphicLayerElement(GraphicLayerElement graphicLayerElement);
        void SetModifier(IGraphicLayerModifier graphicLayerModifier, bool isActual);
        void RemoveGraphicLayerElements();
        void RemoveGraphicLayerElement(GraphicLayerElement graphicLayerElement);

        GraphicLayerElementAdorner GetGraphicLayerElementAdorner(System.Guid elementId);
    }
}
