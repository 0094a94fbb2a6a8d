/*
 * Builds the four view models for the object info panels. The properties, materials and
 * coordination panels share one view model type, while the relations panel gets its own.
 */
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
    public interface IObjectInfoViewModelsFactory
    {
        ObjectInfoRelationsViewModel CreateRelationsViewModel();
        ObjectInfoPropertiesViewModel CreatePropertiesViewModel();
        ObjectInfoPropertiesViewModel CreateMaterialsViewModel();
        ObjectInfoPropertiesViewModel CreateCoordinationViewModel();
    }
}
