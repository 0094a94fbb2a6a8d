/*
 * Internal contract with one member, which saves the filter settings.
 */
namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings
{
    interface IFilterConfigurationViewModel
    {
        void SaveSettings();
    }
}
