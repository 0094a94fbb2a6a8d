/*
 * Registers the remark filter settings page with the host settings system through a MEF export.
 * The repository and search service live in static properties that must be assigned before the
 * editor is opened, because each editor reads them when it is created. The per-instance value
 * provider arrives through SetValueProvider and is handed to each new editor.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings;

[Export(typeof(ISettingsFeature2))]
public class FiltersSettingsFeature : ISettingsFeature2
{
    public static readonly string SettingsKey = "AnnotationBIMFilter-5324FF95-2778-41A0-8B82-B9F67FBAD41C";

    public static IObjectsRepository Repository { get; private set; }

    public static ISearchService SearchService { get; private set; }

    private ISettingValueProvider _settingValueProvider;

    public string Key => SettingsKey;
    public string Title => Resources.RemarkFiltersSettingsFeatureTitle;

    /// <summary>
    /// Each access builds a new view and view model, reading the static Repository and
    /// SearchService at that moment.
    /// </summary>
    public System.Windows.FrameworkElement Editor => new FilterConfigurationView { DataContext = new CommonFilterConfigurationViewModel(Repository, _settingValueProvider, SearchService) };

    public void SetValueProvider(ISettingValueProvider settingValueProvider)
    {
        _settingValueProvider = settingValueProvider;
    }

    public static void SetRepository(IObjectsRepository repository)
    {
        Repository = repository;
    }

    public static void SetSearchService(ISearchService searchService)
    {
        SearchService = searchService;
    }

    /// <summary>
    /// Every stored value is accepted; lines that cannot be parsed are skipped later when the
    /// editor loads them.
    /// </summary>
    public bool IsValid(string settingsItemValue) => true;
}
