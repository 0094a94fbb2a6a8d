/*
 * Gives access to both sides of graphic layer handling: importing and modifying.
 */
namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public interface IGraphicLayerFactory
    {
        IGraphicLayerImporter GetImporter();
        IGraphicLayerModifier GetModifier();
    }
}
