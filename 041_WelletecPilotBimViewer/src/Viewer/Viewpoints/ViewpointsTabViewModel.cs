/*
 * Sidebar tab for viewpoints that wraps a ViewpointsListViewModel built in the constructor from
 * the injected services, the localized Viewpoints title and the viewpoints tab id. The tab's
 * counter is read from that list's items, and its Id and AutomationId share the same tab id.
 * InitAsync must be awaited for the list to load; afterwards it re-announces the header properties
 * so bound views pick up the count. Changing selection asks the list to invalidate its commands.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints
{
  public class ViewpointsTabViewModel : PropertyChangedBase, ICompactTabItem, ISidebarTab
  {
    private bool _isSelected;
    private bool _isVisible = true;

    public ViewpointsTabViewModel(
      IObjectsRepository repository,
      IObjectModifier modifier,
      IDialogService dialogService,
      IUpdateDataService updateDataService,
      IViewpointsService viewpointsService,
      IClientInfo clientInfo,
      IExceptionListener exceptionListener,
      IFileProvider fileProvider)
    {
      MainViewModel = new ViewpointsListViewModel(repository,
        modifier,
        dialogService,
        updateDataService,
        viewpointsService,
        clientInfo,
        exceptionListener,
        fileProvider,
        Resources.Viewpoints,
        SidebarTabIds.ViewPointsTab);
    }

    public string Title => Resources.Viewpoints;

    public ImageSource Icon => Icons.Instance.ModelViewpointsIcon;

    /// <summary>
    /// Empty when there is no list or it has no items; three items show "3".
    /// </summary>
    public string CounterText => MainViewModel?.Items.Count > 0 ? MainViewModel?.Items.Count.ToString() : string.Empty;

    /// <summary>
    /// Always false, so the counter is never highlighted.
    /// </summary>
    public bool IsCounterHighlighted => default;

    public string Id => SidebarTabIds.ViewPointsTab;

    string ISidebarTab.Title => Title;

    public bool IsSelected
    {
      get => _isSelected;
      set
      {
        if (_isSelected == value)
        {
          return;
        }
        // Runs only on a real change, before the new value is stored and announced.
        MainViewModel?.InvalidateCommands();
        _isSelected = value;
        NotifyOfPropertyChange();
      }
    }

    public bool IsVisible
    {
      get => _isVisible;
      set
      {
        // There is no equality check, so every assignment raises a notification.
        _isVisible = value;
        NotifyOfPropertyChange();
      }
    }

    public string AutomationId=> SidebarTabIds.ViewPointsTab;

    public ViewpointsListViewModel MainViewModel { get; set; }

    /// <summary>
    /// MainViewModel is used without a null check here. If InitializeAsync throws or is cancelled
    /// through ct, the exception propagates and the notifications below are skipped.
    /// </summary>
    public async Task InitAsync(IDataObject coordinationModel, CancellationToken ct)
    {
      // Title, Icon and the counter are re-announced only after the list has finished initialising.
      await MainViewModel.InitializeAsync(coordinationModel, ct);
      NotifyOfPropertyChange(nameof(Title));
      NotifyOfPropertyChange(nameof(Icon));
      NotifyOfPropertyChange(nameof(CounterText));
    }

    /// <summary>
    /// Returns the localized title, the same text shown as the tab header.
    /// </summary>
    public override string ToString()
    {
      return Title;
    }
  }
}
