using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.HotKey;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.BimViewer.Manager
{
    /// <summary>
    /// Owns the BIM manager tabs (server operations and settings), keyed by the client's tab page
    /// id, which is also each tab's id.
    /// </summary>
    public class ManagerTabPlugin : INewTabPagePlugin
    {
        private const string COMMAND_NAME = "OpenBIMManager";

        private static readonly string TITLE = Properties.Resources.BimManagerTabTitle;

        private static readonly string TOOL_TIP = Properties.Resources.BimManagerNewTabButtonHint;

        /// <summary>
        /// Written with each saved tab state and checked on restore, so only states saved by this
        /// plug-in are restored here.
        /// </summary>
        private static readonly Guid TabsStateSerializationId = Guid.Parse("5a0c1f4e-3b7d-4f62-9d8e-2c41b6a7e913");

        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IPilotDialogService _pilotDialogService;
        private readonly ISecurityService _securityService;
        private readonly IOpenedTabsListener _openedTabsListener;
        private readonly IDialogService _dialogService;
        private readonly Dictionary<Guid, ManagerViewModel> _tabs = new Dictionary<Guid, ManagerViewModel>();

        public ManagerTabPlugin(ITabServiceProvider tabServiceProvider,
            IObjectsRepository repository,
            IObjectModifier modifier,
            IPilotDialogService pilotDialogService,
            ISecurityService securityService,
            IOpenedTabsListener openedTabsListener)
        {
            _tabServiceProvider = tabServiceProvider;
            _repository = repository;
            _modifier = modifier;
            _pilotDialogService = pilotDialogService;
            _securityService = securityService;
            _openedTabsListener = openedTabsListener;
            _dialogService = new DialogService(pilotDialogService, new SettingsSerializer(), tabServiceProvider);
            Instance = this;
        }

        public static ManagerTabPlugin Instance { get; private set; }

        public IEnumerable<ITab> GetTabs()
        {
            return _tabs.Values;
        }

        /// <summary>
        /// Shows the global settings in a manager tab: an open one is activated, otherwise a new
        /// one is opened.
        /// </summary>
        public void ActivateGlobalSettingsSection()
        {
            var tab = _tabs.FirstOrDefault();
            if (tab.Value != null)
                _tabServiceProvider.ActivateTabPage(tab.Key);
            var viewModel = tab.Value ?? NewManagerTab(true);
            viewModel.ShowSettingsTab();
        }

        #region INewTabPage members

        public void BuildNewTabPage(INewTabPageHost host)
        {
            var icon = IconLoader.GetIcon(_pilotDialogService.Theme == ThemeNames.Dark ? "BIMManagerDark.svg" : "BIMManagerLight.svg");
            host.AddButtonToGroup(TITLE, COMMAND_NAME, TOOL_TIP, icon, NewTabBimExtension.BimGroupId);
        }

        public void OnButtonClick(string name)
        {
            if (name == COMMAND_NAME)
                NewManagerTab(false);
        }

        /// <summary>
        /// With showInNewTab a new host page is opened; with tabIdToReplace a page restored after
        /// restart gets its content; otherwise the active page's content and title are replaced.
        /// </summary>
        private ManagerViewModel NewManagerTab(bool showInNewTab, Guid? tabIdToReplace = null)
        {
            var view = new ManagerView();
            view.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary { Source = new Uri("/Welletec.Pilot.Desktop;component/041/Manager/ManagerTemplates.xaml", UriKind.Relative) });
            Guid tabId;
            if (showInNewTab)
            {
                // The view model needs the page id, which opening returns, so the view gets it after.
                tabId = _tabServiceProvider.OpenTabPageAndGetId(TITLE, view);
            }
            else if (tabIdToReplace.HasValue)
            {
                tabId = tabIdToReplace.Value;
                _tabServiceProvider.UpdateTabPageContent(tabId, TITLE, view);
            }
            else
            {
                tabId = _tabServiceProvider.GetActiveTabPageId();
                _tabServiceProvider.UpdateActiveTabPageTitle(TITLE);
                _tabServiceProvider.UpdateActiveTabPageContent(view);
            }

            var settingsProvider = _repository.GetServerCommandProxy<IBimSettingsProvider>(Constants.BimServerName);
            var viewModel = new ManagerViewModel(tabId, settingsProvider, _repository, _modifier, _dialogService,
                new ServerManagerService(_repository), _securityService);
            view.ViewModel = viewModel;
            var activeTabId = _tabServiceProvider.GetActiveTabPageId();
            viewModel.SetIsActive(activeTabId == tabId);
            _tabs[tabId] = viewModel;

            _openedTabsListener.OnTabOpened(viewModel.Id);
            return viewModel;
        }

        #endregion

        #region IHotKey

        public void AssignHotKeys(IHotKeyCollection hotKeyCollection)
        {
        }

        public void OnHotKeyPressed(string commandId, ObjectsViewContext context)
        {
        }

        #endregion

        #region IHandle

        public void Handle(UnloadedEventArgs message)
        {
            foreach (var tab in _tabs.Values)
                tab.Dispose();

            _tabs.Clear();
        }

        public void Handle(CloseTabEventArgs message)
        {
            if (!_tabs.TryGetValue(message.TabId, out var tab))
                return;

            tab.Dispose();
            _tabs.Remove(message.TabId);
        }

        /// <summary>
        /// Only the active manager tab reads the server operations.
        /// </summary>
        public void Handle(ActiveTabChangedEventArgs message)
        {
            foreach (var pair in _tabs)
                pair.Value.SetIsActive(pair.Key == message.ActiveTabId);
        }

        public void Handle(TabUndockedEventArgs message)
        {
        }

        public void Handle(TabDockedEventArgs message)
        {
        }

        #endregion

        #region ITabStateHandler

        /// <summary>
        /// A manager tab has nothing of its own to keep; its view saves its selected section.
        /// </summary>
        public bool TrySaveTabState(Guid tabId, out Guid extensionId, out string state, out string tabTitle)
        {
            if (_tabs.ContainsKey(tabId))
            {
                extensionId = TabsStateSerializationId;
                state = string.Empty;
                tabTitle = TITLE;
                return true;
            }
            extensionId = Guid.Empty;
            state = null;
            tabTitle = null;
            return false;
        }

        public bool TryAddTabAndRestoreState(Guid extensionId, string state, Guid tabId)
        {
            if (extensionId != TabsStateSerializationId)
                return false;
            NewManagerTab(false, tabId);
            return true;
        }

        #endregion
    }
}
