/*
 * Disposable host for AvalonDock tabs: it adds tabs to a pane, finds layout documents by title, id
 * or active state, activates tabs, and forwards reconnect, org unit and location changes. It
 * raises AddNewTabEvent, and OnDocumentClosed has the shape of an event handler for closed
 * documents.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace Welletec.Pilot.Client
{
    public interface ITabHostView : IDisposable
    {
        List<LayoutDocument> Tabs { get; }
        int TabsCount { get; }

        event EventHandler<AddTabEventArgs> AddNewTabEvent;

        ITabTitleChangeProvider AddTab(string title, TabView tabView, LayoutDocumentPane clickedDocumentPane);
        void BeforeReconnect();
        void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager);
        void OnDocumentClosed(object sender, DocumentClosedEventArgs documentClosedEventArgs);
        void NotifyOrgUnitChanged();
        void OnLocationChanged();
        LayoutDocumentPane GetMainDocumentPane();
        /// <summary>
        /// Returns a pane that is either newly added or the closest existing one.
        /// </summary>
        LayoutDocumentPane AddNewOrGetClosestLayoutDocumentPane();
        /// <summary>
        /// Looks a document up by title together with an isActive flag; the overload below looks it
        /// up by tab id.
        /// </summary>
        TabLayoutDocument GetTabLayoutDocument(string title, bool isActive);
        TabLayoutDocument GetTabLayoutDocument(Guid tabId);
        TabLayoutDocument GetActiveTabLayoutDocument();
        IEnumerable<TabLayoutDocument> GetLayoutDocuments();
        void ActivateTabView(TabView tabViewToActivate, Action onComplete = null);
        void ActivateTabRelativelyAnother(ITab fromTab, ITab toTab);
        void ShowNavigator();
        bool CanCloseAllTabs();
        void CloseActiveTab();
    }
}
