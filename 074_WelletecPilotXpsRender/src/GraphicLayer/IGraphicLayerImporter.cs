/*
 * Loads graphic layers, either for a whole document context or for one element by id, and reports
 * results through handlers. Load returns the result directly instead.
 */
using Welletec.Pilot.XpsRender.Tools;
using System;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public interface IGraphicLayerImporter
    {
        /// <summary>
        /// These are settable properties, not events, so assigning one replaces any handler set
        /// before.
        /// </summary>
        EventHandler<GraphicLayerLoadedEventArgs> OnGraphicLayersLoaded { get; set; }
        EventHandler<GraphicLayerLoadedEventArgs> OnSingleGraphicElementLoaded { get; set; }

        void LoadGraphicLayer(DocumentContext context);
        void LoadElement(Guid graphicElementId);
        GraphicLayerLoadedEventArgs Load();
    }
}
