/*
 * Builds the settings feature for editing personal annotation filters. It binds a filter editor
 * view to a view model that uses an annotation search context, then wraps it with the personal
 * annotation filter key and the editor dialog caption.
 */
using Welletec.Pilot.Client.SettingsEditors;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using SystemSettingsKeys = Welletec.Pilot.Common.SystemSettingsKeys;

namespace Welletec.Pilot.Client.Annotations.Filters
{
    public interface IFilterEditorFactory
    {
        CommonTaskFiltersSettingsFeature GetSettingsFeature(IDialogService dialogService, IContextWrapper context);
    }

    public class FilterEditorFactory : IFilterEditorFactory
    {
        public CommonTaskFiltersSettingsFeature GetSettingsFeature(IDialogService dialogService, IContextWrapper context)
        {
            // Each call creates a new search context, editor and view model; nothing is cached.
            var annotationSearchContext = new AnnotationSearchExpressionContext(context, dialogService);
            var editor = new CommonTaskFiltersEditor()
            {
                DataContext = new CommonTaskFiltersEditorViewModel(context, dialogService, annotationSearchContext)
            };

            var feature = new CommonTaskFiltersSettingsFeature(SystemSettingsKeys.PersonalAnnotationFilterFeatureKey,
                Properties.Resources.EditPersonalFiltersDialogCaption,
                editor);
            return feature;
        }
    }
}
