/*
 * Serializable wrapper that carries a list of graphic layer elements as one object.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    [System.Serializable]
    public class GraphicLayerElementSaveObj
    {
        public List<GraphicLayerElement> GraphicLayerElements { get; set; }
    }
}
