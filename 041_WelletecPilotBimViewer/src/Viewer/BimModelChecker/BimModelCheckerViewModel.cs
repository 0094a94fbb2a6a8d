using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// The model check side-bar tab's main view model: it takes the tab's services and the
    /// coordination model it is opened for. The checker's journals list and its commands are not
    /// written, so there are no commands to invalidate.
    /// </summary>
    public class BimModelCheckerViewModel : PropertyChangedBase
    {
        private readonly IBimModelCheckerService _bimModelCheckerService;
        private IDataObject _coordinationModel;

        public BimModelCheckerViewModel(IDialogService dialogService, IObjectsRepository repository, IObjectModifier modifier,
            IUpdateDataService updateDataService, ISearchResultListener searchResultListener, IBimModelCheckerService bimModelCheckerService,
            ISearchSetTabNavigationService searchSetTabNavigationService, ITabServiceProvider tabServiceProvider,
            IBimJournalsModifier bimJournalsModifier, IClientInfo clientInfo, IFileProvider fileProvider)
        {
            _bimModelCheckerService = bimModelCheckerService;
        }

        public void InvalidateCommands()
        {
        }

        public Task InitializeAsync(IDataObject coordinationModel, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            _coordinationModel = coordinationModel;
            return Task.CompletedTask;
        }
    }
}
