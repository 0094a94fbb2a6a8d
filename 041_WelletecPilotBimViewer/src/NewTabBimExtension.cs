/*
 * Wraps a viewer plugin and a manager plugin behind one new-tab page, hot-key handler, tab-state
 * handler and tab manager. Most calls go to both plugins in turn, viewer first, while the
 * tab-state calls stop at the first plugin that accepts. It subscribes itself to the event
 * aggregator and turns open and active-tab events into its own TabOpened and TabSelectionChanged
 * events. It keeps the last selected tab so that each change reports both the new tab and the
 * previous one.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.Manager;
using Welletec.Pilot.BimViewer.SDK.Search;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Viewer;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.HotKey;

namespace Welletec.Pilot.BimViewer
{
    [Export(typeof(INewTabPage))]
    [Export(typeof(ITabStateHandler))]
    [Export(typeof(IHotKey<ObjectsViewContext>))]
    public class NewTabBimExtension : INewTabPage, IHotKey<ObjectsViewContext>, ITabStateHandler, ITabsManager,
        IOpenedTabsListener
    {
        public event EventHandler<TabEventArgs> TabOpened;
        public event EventHandler<TabSelectionChangedEventArgs> TabSelectionChanged;

        public static Guid BimGroupId = Guid.Parse("75877B75-408F-4018-AF27-41FF740ADD87");

        private readonly IReadOnlyList<INewTabPagePlugin> _plugins;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The previous selection, sent as the old value with the next TabSelectionChanged; null
        /// before any selection or when the selected id matched no plugin tab.
        /// </summary>
        private ITab _selectedTab;

        [ImportingConstructor]
        public NewTabBimExtension(IPilotServices pilotServices,
            IBimServices bimServices,
            ITabServiceProvider tabServiceProvider)
        {
            _eventAggregator = pilotServices.EventAggregator;  // Store the reference. Need it to subscribe to the event bus in the constructor, the unsubscribe in the clean up handler
            // This order sets the order of every loop below, so the viewer plugin wins
            // TrySaveTabState and TryAddTabAndRestoreState when both plugins would accept.
            _plugins = new INewTabPagePlugin[] {
                new ViewerExtension(pilotServices, bimServices, new RequirementsChecker(new Registry()), this),
                new ManagerTabPlugin(
                    pilotServices.TabServiceProvider,
                    pilotServices.Repository,
                    pilotServices.Modifier,
                    pilotServices.PilotDialogService,
                    bimServices.SecurityService, this),
            };
            // Routes aggregator events to the Handle methods; Handle(UnloadedEventArgs) undoes
            // this.
            _eventAggregator.Subscribe(this);
            pilotServices.ServiceProvider.Register(this);

            ModelSearchManager searchManager = new ModelSearchManager(pilotServices.Repository, pilotServices.FileProvider);
            pilotServices.ServiceProvider.Register(searchManager);
        }

        public IEnumerable<ITab> GetTabs()
        {
            // Builds a new list on each call, so lookups by id see the tabs the plugins hold now.
            List<ITab> allTabs = new List<ITab>();
            foreach (var plugin in _plugins)
            {
                allTabs.AddRange(plugin.GetTabs());
            }

            return allTabs;
        }

        public void OnTabOpened(Guid openedTabId)
        {
            // The tab is null when no plugin owns the id, but the event is still raised, and the
            // opening is then reported as a selection change.
            ITab? openedTab = GetTabs().FirstOrDefault(t => t.Id == openedTabId);
            this.TabOpened?.Invoke(this, new TabEventArgs(openedTab));

            this.OnTabSelectionChanged(openedTabId);
        }

        public void OnTabSelectionChanged(Guid selectedTabId)
        {
            ITab? selectedTab = GetTabs().FirstOrDefault(t => t.Id == selectedTabId);
            // Example: going from tab A to tab B raises args with B and A, then B is stored for
            // the next change.
            TabSelectionChanged?.Invoke(this, new TabSelectionChangedEventArgs(selectedTab, _selectedTab));
            _selectedTab = selectedTab;
        }

        public void BuildNewTabPage(INewTabPageHost host)
        {
            foreach (INewTabPage plugin in _plugins)
                plugin.BuildNewTabPage(host);
        }

        public void OnButtonClick(string name)
        {
            foreach (INewTabPage plugin in _plugins)
                plugin.OnButtonClick(name);
        }

        public void AssignHotKeys(IHotKeyCollection hotKeyCollection)
        {
            foreach (var plugin in _plugins)
                plugin.AssignHotKeys(hotKeyCollection);
        }

        public void OnHotKeyPressed(string commandId, ObjectsViewContext context)
        {
            foreach (var plugin in _plugins)
                plugin.OnHotKeyPressed(commandId, context);
        }

        public bool TrySaveTabState(Guid tabId, out Guid extensionId, out string state, out string? tabTitle)
        {
            foreach (var plugin in _plugins)
            {
                // Each plugin writes the out values, and the first one that returns true wins.
                if (plugin.TrySaveTabState(tabId, out extensionId, out state, out tabTitle))
                    return true;
            }

            // Reached only when no plugin claims the tab; resets the outputs so values left by a
            // rejecting plugin never reach the caller.
            extensionId = Guid.Empty;
            state = null;
            tabTitle = null;

            return false;
        }

        public bool TryAddTabAndRestoreState(Guid extensionId, string state, Guid tabId)
        {
            foreach (var plugin in _plugins)
            {
                if (plugin.TryAddTabAndRestoreState(extensionId, state, tabId))
                    return true;
            }

            return false;
        }

        public void Handle(UnloadedEventArgs message)
        {
            foreach (var plugin in _plugins)
                plugin.Handle(message);

            // Unsubscribes only after forwarding, so the plugins still receive the unload message.
            _eventAggregator.Unsubscribe(this);
        }

        public void Handle(CloseTabEventArgs message)
        {
            foreach (var plugin in _plugins)
                plugin.Handle(message);
        }

        public void Handle(ActiveTabChangedEventArgs message)
        {
            foreach (var plugin in _plugins)
                plugin.Handle(message);

            // Plugins react first, then the selection event reports the new active tab.
            this.OnTabSelectionChanged(message.ActiveTabId);
        }

        public void Handle(TabUndockedEventArgs message)
        {
            foreach (var plugin in _plugins)
                plugin.Handle(message);
        }

        public void Handle(TabDockedEventArgs message)
        {
            foreach (var plugin in _plugins)
                plugin.Handle(message);
        }
    }
}
