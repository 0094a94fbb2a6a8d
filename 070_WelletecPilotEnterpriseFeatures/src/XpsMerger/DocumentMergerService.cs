/*
 * Connects callers to the document merger tab: it creates the tab's view model, wraps the tab host
 * for saving, and passes documents into a merger tab. SetTabsService must be called before
 * IsActive, AddDocument or AddDocuments, because all three use the stored tab host. Tab lookups
 * run inside the dispatcher's Invoke, so the tab views are read on the context thread and the
 * result is then handed back to the caller.
 */
using System.Windows.Threading;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Services.XpsMergerService;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls.Windows;
using System.Collections.Generic;
using System;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.EnterpriseFeatures.XpsMerger
{
    public class DocumentMergerService : IDocumentMergerService
    {
        private readonly IPilotStorage _pilotStorage;
        private readonly IConnectionListener _connectionListener;
        private readonly IExceptionListener _exceptionListener;
        private readonly IExtensionsObserver _extensionsObserver;
        private readonly IContextThreadDispatcher _dispatcher;
        private TabHostViewModel _tabHost;

        public DocumentMergerService(IPilotStorage pilotStorage, IConnectionListener connectionListener, IExceptionListener exceptionListener, IExtensionsObserver extensionsObserver, IContextThreadDispatcher dispatcher)
        {
            _pilotStorage = pilotStorage;
            _connectionListener = connectionListener;
            _exceptionListener = exceptionListener;
            _extensionsObserver = extensionsObserver;
            _dispatcher = dispatcher;
        }

        public ITabContentVewModel CreateXpsMergerTab(ITitleChangeProvider titleChangeProvider, IContextWrapper context, IDialogService dialogService, IMultiSelectManager multiSelectManager)
        {
            return new XpsMergerTabViewModel(titleChangeProvider, context, _connectionListener, dialogService, _pilotStorage, multiSelectManager, _exceptionListener, _extensionsObserver);
        }

        public IDocumentMergerTab GetDocumentMergerTab(TabHostViewModel tabHostModel)
        {
            return new DocumentMergerTab(tabHostModel);
        }

        public void SetTabsService(TabHostViewModel tabHost)
        {
            _tabHost = tabHost;
        }

        /// <summary>
        /// True only when the selected tab is a merger tab; a merger tab that is open but not
        /// selected does not count.
        /// </summary>
        public bool IsActive()
        {
            return GetActiveMergerTab() != null;
        }

        /// <summary>
        /// A document is added only to the active merger tab. When no merger tab is active, the
        /// callback is called at once with false and the document is not added.
        /// </summary>
        public void AddDocument(DocumentInfo document, Action<bool> completedCallback)
        {
            var mergerTab = GetActiveMergerTab();
            if (mergerTab != null)
            {
                mergerTab.XpsMergerViewModel.AddFile(document, completedCallback);
            }
            else
            {
                completedCallback(false);
            }
        }

        /// <summary>
        /// Unlike AddDocument, this uses any open merger tab and opens a standard one when none
        /// exists. It then brings the tab titled with the DocumentMerger resource to the front. If
        /// no merger tab can be found even after opening one, the documents are not added.
        /// </summary>
        public void AddDocuments(IEnumerable<IObject> documents)
        {
            var mergerTab = GetMergerTab();
            if (mergerTab == null)
            {
                _tabHost.OpenStandardTab(TabType.XpsMerger);
                mergerTab = GetMergerTab();
            }

            _tabHost.ActivateTabPage(Resources.DocumentMerger);
            mergerTab?.XpsMergerViewModel.AddDocuments(documents);
        }

        /// <summary>
        /// The active tab must be a TabView whose DataContext is a TabViewModel holding an
        /// XpsMergerTabViewModel; any other tab gives null.
        /// </summary>
        private XpsMergerTabViewModel GetActiveMergerTab()
        {
            XpsMergerTabViewModel mergerTab = null;
            _dispatcher.Invoke(() =>
            {
                var activeTab = _tabHost.GetActiveTab();
                if (activeTab is TabView tabView)
                {
                    if (tabView.DataContext is TabViewModel tabViewModel && tabViewModel.ContentViewModel is XpsMergerTabViewModel)
                    {
                        mergerTab = (XpsMergerTabViewModel)tabViewModel.ContentViewModel;
                    }
                }
            });
            return mergerTab;
        }

        /// <summary>
        /// Returns any open merger tab, whether or not it is selected, or null when none is open.
        /// </summary>
        private XpsMergerTabViewModel GetMergerTab()
        {
            XpsMergerTabViewModel mergerTab = null;
            _dispatcher.Invoke(() =>
            {
                var openedTab = _tabHost.GetOpenedTab<XpsMergerTabViewModel>();
                if (openedTab != null)
                {
                    mergerTab = openedTab;
                }
            });
            return mergerTab;
        }
    }
}
