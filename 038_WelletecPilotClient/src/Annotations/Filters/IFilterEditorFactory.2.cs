/*
 * Declares one method that returns a CommonTaskFiltersSettingsFeature built from a dialog service
 * and a context wrapper.
 */
using Welletec.Pilot.Client.SettingsEditors;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Annotations.Filters
{
    public interface IFilterEditorFactory
    {
        CommonTaskFiltersSettingsFeature GetSettingsFeature(IDialogService dialogService, IContextWrapper contextWrapper);
    }
}
