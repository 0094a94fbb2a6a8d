/*
 * Supplies graphic-layer services: GetModifier returns a new modifier whose members do nothing,
 * and GetImporter returns null.
 */
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.Xps.GraphicLayer
{
    public class PilotCreateGraphicLayerFactory : IGraphicLayerFactory
    {
        public IGraphicLayerImporter GetImporter()
        {
            return null;
        }

        public IGraphicLayerModifier GetModifier()
        {
            return new PilotCreateGraphicLayerModifier();
        }
    }
}
