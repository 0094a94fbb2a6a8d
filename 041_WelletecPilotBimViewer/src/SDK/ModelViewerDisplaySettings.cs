/*
 * Wraps a common viewer settings object so it can be returned as IModelViewerDisplaySettings; the
 * reference is stored as given and exposed read-only.
 */
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.BimViewer.SDK
{
    public class ModelViewerDisplaySettings : IModelViewerDisplaySettings
    {
        public ModelViewerDisplaySettings(IModelViewerCommonSettings modelViewerCommonSettings)
        {
            ModelViewerCommonSettings = modelViewerCommonSettings;
        }
        public IModelViewerCommonSettings ModelViewerCommonSettings { get; }
    }
}
