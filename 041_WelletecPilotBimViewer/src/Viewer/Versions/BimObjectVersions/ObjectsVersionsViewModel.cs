/*
 * Holds a newest-first list of object versions (VersionsCollection) and the selected one, asks
 * IVersionLoader to show a version when the selection changes, and builds the compare toolbar.
 * Updates from IUpdateDataService arrive through a DispatchingVersionsUpdater wrapped around this
 * instance, so InvalidateVersions, UnloadVersions and the other updater calls run queued on the
 * dialog service's dispatcher. Adding or removing versions renumbers the labels so the oldest is
 * v1. Comparing goes through IComparer, either for one chosen older version or through the compare
 * dialog. Dispose unsubscribes the same wrapper instance that the constructor subscribed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems.MenuItems;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Dialogs;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel.BimObjectVersions;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions
{
  public sealed class ObjectsVersionsViewModel : ObjectsVersionsViewModelBase, IVersionsUpdater, IVersionController
  {
    private readonly IVersionLoader _versionLoader;
    private readonly ITabServiceProvider _tabServiceProvider;
    private readonly IComparer _comparer;
    private readonly IDialogService _dialogService;
    private readonly IObjectsRepository _repository;
    private readonly DelegateCommand _compareVersions;
    private readonly DelegateCommand<ObjectVersionModel> _compareSelectedVersion;
    private readonly DispatchingVersionsUpdater _dispatchingVersionsUpdater;
    private readonly IUpdateDataService _updateDataService;
    private readonly IClientInfo _clientInfo;

    public ObservableCollection<object> ObjectVersionsToolbarItems { get; } = new ObservableCollection<object>();

    public ObjectsVersionsViewModel(IVersionLoader versionLoader,
      ITabServiceProvider tabServiceProvider,
      IComparer comparer,
      IDialogService dialogService,
      IUpdateDataService updateDataService, 
      IObjectsRepository repository,
      IClientInfo clientInfo)
    {
      _versionLoader = versionLoader;
      _tabServiceProvider = tabServiceProvider;
      _comparer = comparer;
      _dialogService = dialogService;
      _repository = repository;
      _clientInfo = clientInfo;
      _compareVersions = new DelegateCommand(ShowCompareDialog, CanExecuteObjectsVersionsCommands);
      _compareSelectedVersion = new DelegateCommand<ObjectVersionModel>(CompareSelectedVersion, CanExecuteObjectsVersionsCommands);
      _updateDataService = updateDataService;
      // The update service only ever sees the wrapper, never this object, which is why Dispose
      // must unsubscribe _dispatchingVersionsUpdater and not this.
      _dispatchingVersionsUpdater = new DispatchingVersionsUpdater(this, _dialogService.Dispatcher);
      _updateDataService.Subscribe(_dispatchingVersionsUpdater);
      EnableFilter();
      InvalidateVersionsToolbar();
    }

    private ObjectVersionModel _selectedVersion;

    public override ObjectVersionModel SelectedVersion
    {
      get => _selectedVersion;
      set
      {
        if (value == _selectedVersion)
        {
          return;
        }

        // A null value, or an empty list, is stored without loading anything. LoadVersion runs
        // before the field is overwritten so that the old selection's date is passed as the
        // starting revision.
        if (value != null && VersionsCollection.Any())
        {
          LoadVersion(_selectedVersion?.DateUtc, value.DateUtc);
        }

        _selectedVersion = value;
        NotifyOfPropertyChange();
        InvalidateVersionsToolbar();
      }
    }

    /// <summary>
    /// The list is kept newest first, so its first item is the actual revision.
    /// </summary>
    public DateTime? ActualRevision => VersionsCollection.FirstOrDefault()?.DateUtc;
    public DateTime? SelectedRevision => SelectedVersion?.DateUtc;

    public bool IsActualVersion
    {
      get => _selectedVersion != null && _selectedVersion.Id == VersionsCollection.FirstOrDefault()?.Id;
    }

    public void UnloadVersions(IReadOnlyList<FileVersion> versions)
    {
      var idsToRemove = new HashSet<Guid>(versions.Select(x => x.File.Id));
      // If the selection is among the versions being removed, it moves through the setter to the
      // newest remaining version, loading it, before any removal; when none remain it becomes null
      // and nothing is loaded.
      if (SelectedVersion != null && idsToRemove.Contains(SelectedVersion.Id))
      {
        SelectedVersion = VersionsCollection.FirstOrDefault(x => !idsToRemove.Contains(x.Id));
      }

      foreach (var versionToRemove in versions)
      {
        var objVersionToRemove = VersionsCollection.FirstOrDefault(x => x.Id == versionToRemove.File.Id);
        this.VersionsCollection.Remove(objVersionToRemove);
      }

      RestoreVersionsCounters();
    }

    public void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh = true, List<Guid> modelPartContext = null)
    {
      // True only when the selection was the newest version before any new versions are inserted.
      var needRefreshSelected = _selectedVersion != null && _selectedVersion.Id == VersionsCollection.FirstOrDefault()?.Id;
      // ToDictionary throws ArgumentException if two incoming versions share a file id.
      var versionDictionary = versions.ToDictionary(x => x.File.Id);
      var oldFileIds = new HashSet<Guid>(VersionsCollection.Select(x => x.Id));
      // Keeps only ids not already listed, newest created first.
      var filteredVersions = versionDictionary.Where(v => !oldFileIds.Contains(v.Key)).Select(x => x.Value).OrderByDescending(x => x.File.Created).ToList();
      // No new versions means no renumbering, no selection change and no toolbar rebuild.
      if (!filteredVersions.Any())
      {
        return;
      }

      foreach (var version in filteredVersions)
      {
        var objectVersionModel = new ObjectVersionModel(version, "versions", _tabServiceProvider, _repository, _dialogService.Dispatcher, _clientInfo);
        // Finds the first listed version older than the new one to keep newest-first order. With
        // dates [10, 8, 5] and a new 7 the loop stops at i = 2 and the list becomes [10, 8, 7, 5];
        // an equal date goes after the existing entries.
        var i = 0;
        for (; i < VersionsCollection.Count; i++)
        {
          if (DateTime.Compare(VersionsCollection[i].DateUtc, objectVersionModel.DateUtc) < 0)
            break;
        }

        VersionsCollection.Insert(i, objectVersionModel);
        _versionLoader.OnVersionAdded(objectVersionModel.DateUtc);
      }

      RestoreVersionsCounters();
      // The selection stays put while comparing with a selection, or when the user had picked an
      // older version.
      if ((_comparer.IsInCompareMode && _selectedVersion != null) || (_selectedVersion != null && !needRefreshSelected))
      {
        return;
      }
      // Here the selection was the newest, or nothing was selected. Only a previously newest
      // selection with refresh set loads the range from the old date to the new newest; otherwise
      // the selection moves without loading.
      if (needRefreshSelected && refresh)
      {
        LoadVersion(_selectedVersion?.DateUtc, VersionsCollection.First().DateUtc, modelPartContext);
      }
      // Writing the field bypasses the setter, so LoadVersion does not run a second time; the
      // change is announced by hand.
      _selectedVersion = VersionsCollection.FirstOrDefault();
        NotifyOfPropertyChange(nameof(SelectedVersion));
     InvalidateVersionsToolbar();
    }

    /// <summary>
    /// Needs an exact date match; with none, the selection is left unchanged.
    /// </summary>
    public void SelectVersion(DateTime revision)
    {
      foreach (var version in VersionsCollection)
      {
        if (DateTime.Compare(version.DateUtc, revision) != 0)
          continue;

        SelectedVersion = version;
        return;
      }
    }

    public bool IsVersionActual(DateTime version)
    {
      var actualVersion = VersionsCollection.FirstOrDefault()?.DateUtc;

      // An empty list makes any date count as actual.
      return actualVersion == null || DateTime.Compare(actualVersion.Value, version) == 0;
    }

    public void VersionsLoaded()
    {
      InvalidateVersionsToolbar();
    }

    private void RestoreVersionsCounters()
    {
      var i = 0;
      // Walking oldest first gives the oldest v1; three versions listed newest first get v3, v2,
      // v1.
      foreach (var version in VersionsCollection.Reverse())
      {
        version.VersionIndexText = $"v{++i}";
      }

      Versions.Refresh();
    }

    private void LoadVersion(DateTime? revisionFrom, DateTime revisionTo, List<Guid> modelPartContext = null)
    {
      // Compare mode is left before a single version is shown.
      if (_comparer.IsInCompareMode)
      {
        _comparer.ExitCompareMode();
      }

      _versionLoader.ShowVersion(revisionFrom, revisionTo, modelPartContext);
    }

    /// <summary>
    /// Selects by exact date through the setter, which also loads it; the version panel is shown
    /// whether or not a match was found.
    /// </summary>
    public void LoadVersion(DateTime revisionTo)
    {
      var objVersion = VersionsCollection.FirstOrDefault(x => x.DateUtc == revisionTo);
      if (objVersion != null)
      {
        SelectedVersion = objVersion;
      }

      _versionLoader.ShowVersionPanel();
    }

    private static readonly ImageSource CompareObjectWithIcon = Icons.Instance.CompareObjectWithIcon;

    public void OnModelPartChanged(IModelPartInfo modelPartInfo)
    {
      foreach (var item in VersionsCollection.Where(v => v.ModelPartId == modelPartInfo.Id))
      {
        item.ModelPartName = modelPartInfo.ModelPartName;
      }
    }

    /// <summary>
    /// Returns up to number versions listed after the selected one, that is older, from the same
    /// model part. SelectedVersion must not be null. With the selection at index 2 it skips 3
    /// items; a selection not in the list gives IndexOf -1 and the scan starts at index 0.
    /// </summary>
    public IReadOnlyList<ObjectVersionModel> GetNextVersionsList(int number = 10)
    {
      var selectedIndex = VersionsCollection.IndexOf(SelectedVersion);
      return VersionsCollection.Skip(selectedIndex + 1).Where(x=>x.ModelPartId == SelectedVersion.ModelPartId)
        .Take(number).ToList();
    }

    /// <summary>
    /// Same test as GetNextVersionsList without a limit, and false when nothing is selected; it
    /// decides whether the quick-compare menu is enabled.
    /// </summary>
    public bool HasNextVersionsList()
    {
      if (SelectedVersion == null)
      {
        return false;
      }
      var selectedIndex = VersionsCollection.IndexOf(SelectedVersion);
      return VersionsCollection.Skip(selectedIndex + 1).Any(x => x.ModelPartId == SelectedVersion.ModelPartId);
    }

    public void InvalidateVersionsToolbar()
    {
      // The toolbar is rebuilt from scratch on every call, so it reflects the selection and
      // version count at that moment.
      ObjectVersionsToolbarItems.Clear();
      var toolbarBuilder = new ToolbarBuilder(ObjectVersionsToolbarItems);

      ((IToolbarMenuButtonItemBuilder)toolbarBuilder.AddMenuItem("miFastCompare")
        .WithIcon(CompareObjectWithIcon)
        .WithHeader(Resources.CompareWithHeader)
        .WithHint(Resources.CompareWithHeader)
        .WithIsEnabled(CanExecuteObjectsVersionsCommands() && HasNextVersionsList()))
        .SubmenuRequested += (o, e) =>
        {
          // The submenu is built only when requested: a disabled group header naming the selected
          // model part, up to ten older versions each bound to _compareSelectedVersion with that
          // version as parameter, a show-more item, then the compare dialog command.
          e.Builder.AddButtonItem("tbiGroupPersonalTemplatesProcesses")
            .WithHeader(new GroupHeaderMenuItem(string.Format(Resources.PreviousVersionsHeader, SelectedVersion.ModelPartName))).WithIsEnabled(false);
          foreach (var version in GetNextVersionsList())
          {
            e.Builder.AddButtonItem("tbiFastCompareVersionItem"+ version.VersionIndexText)
              .WithHeader(version)
              .WithCommandParameter(version)
              .WithCommand(_compareSelectedVersion);
          }

          e.Builder.AddShowMoteButtonItem("tbiShowMore");
          e.Builder.AddSeparator();
          e.Builder.AddButtonItem("tbiCompareDialogCommand")
            .WithHeader(Resources.SelectVersionsHeader)
            .WithIcon(Welletec.Pilot.Theme.Icons.Instance.CompareBrowse).WithIsEnabled(true).WithCommand(_compareVersions);
        };

      toolbarBuilder.AddButtonItem("miCompareDialogCommand")
        .WithCommand(_compareVersions)
        .WithIcon(Welletec.Pilot.Theme.Icons.Instance.CompareBrowse)
        .WithHint(Resources.SelectVersionsHeader);
      toolbarBuilder.AddSeparator();
    }

    /// <summary>
    /// The argument is ignored; it needs a selection and at least two versions.
    /// </summary>
    private bool CanExecuteObjectsVersionsCommands(ObjectVersionModel versionTo)
    {
      return SelectedVersion != null && VersionsCollection.Count > 1;
    }

    private bool CanExecuteObjectsVersionsCommands()
    {
      // Needs at least two versions; it gates the compare dialog command and the quick-compare
      // menu.
      return VersionsCollection.Count > 1;
    }

    public void ShowCompareDialog()
    {
      _dialogService.ShowVersionCompareDialog(this, _comparer);
    }

    public void CompareSelectedVersion(ObjectVersionModel versionToCompare)
    {
      // Compares the selection with the chosen version, limited to the chosen version's model
      // part, then rebuilds the toolbar so its enabled states are refreshed.
      _comparer.CompareVersions(SelectedVersion, versionToCompare, new List<Guid> { versionToCompare.ModelPartId }, false);
      InvalidateVersionsToolbar();
    }

    public override void Dispose()
    {
      base.Dispose();

      _selectedVersion = null;
      _updateDataService.Unsubscribe(_dispatchingVersionsUpdater);
    }

    public void Clear()
    {
      // Clears the field directly, skipping the setter, so no version is loaded.
      _selectedVersion = null;
      VersionsCollection.Clear();
    }

    public void OnModelPartLoaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
    {
    }

    public void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
    {
    }
  }
}
