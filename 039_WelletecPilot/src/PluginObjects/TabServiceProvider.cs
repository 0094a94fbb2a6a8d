/*
 * Adapts the plugin-side ITabServiceProvider to an ITabServiceProviderCrossDomain by forwarding
 * calls unchanged. The one change is that FrameworkElementAdapters.ViewToContractAdapter turns
 * each WPF FrameworkElement view into a contract before it is passed, so the view can be hosted
 * across an application-domain boundary. As a MarshalByRefObject with an unlimited lease, it can
 * itself be used remotely.
 */
using System;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    public class TabServiceProvider : MarshalByRefObject, ITabServiceProvider
    {
        private readonly ITabServiceProviderCrossDomain _tabServiceProvider;

        public TabServiceProvider(ITabServiceProviderCrossDomain tabServiceProvider)
        {
            // A null inner provider fails here rather than at the first forwarded call.
            _tabServiceProvider = tabServiceProvider ?? throw new ArgumentNullException("tabServiceProvider");
        }

        public IEnumerable<string> GetTabPageTitles()
        {
            // ToList enumerates the inner result once, here, and returns a list, so later
            // enumeration by the caller makes no further calls on that result.
            return _tabServiceProvider.GetTabPageTitles().ToList();
        }

        public string GetActiveTabPageTitle()
        {
            return _tabServiceProvider.GetActiveTabPageTitle();
        }

        public Guid GetActiveTabPageId()
        {
            return _tabServiceProvider.GetActiveTabPageId();
        }

        public void ActivateTabPage(string title)
        {
            _tabServiceProvider.ActivateTabPage(title);
        }

        public void ActivateTabPage(Guid tabId)
        {
            _tabServiceProvider.ActivateTabPage(tabId);
        }


        public void OpenStandardTab(StandardTabType tabType)
        {
            _tabServiceProvider.OpenStandardTab(tabType);
        }

        public string OpenNewTabPage(bool isInOtherPane = false)
        {
            return _tabServiceProvider.OpenNewTabPage(isInOtherPane);
        }

        public void OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false)
        {
            // The contract adapter wraps the view for the cross-domain call, and every view-taking
            // method below does the same conversion first.
            var contractView = FrameworkElementAdapters.ViewToContractAdapter(view);
            _tabServiceProvider.OpenTabPage(title, contractView, isInOtherPane);
        }

        public Guid OpenTabPageAndGetId(string title, FrameworkElement view, bool isInOtherPane = false)
        {
            var vrew = FrameworkElementAdapters.ViewToContractAdapter(view);
            // Calls the same inner OpenTabPage as the method above, but returns its Guid instead
            // of discarding it.
            return _tabServiceProvider.OpenTabPage(title, vrew, isInOtherPane);
        }

        public void CloseTabPage(string title)
        {
            _tabServiceProvider.CloseTabPage(title);
        }

        public void UpdateTabPageContent(string oldTitle, string newTitle, FrameworkElement view)
        {
            var contractView = FrameworkElementAdapters.ViewToContractAdapter(view);
            _tabServiceProvider.UpdateTabPageContent(oldTitle, newTitle, contractView);
        }

        public void UpdateTabPageContent(Guid tabId, string title, FrameworkElement view)
        {
            var contractView = FrameworkElementAdapters.ViewToContractAdapter(view);
            _tabServiceProvider.UpdateTabPageContent(tabId, title, contractView);
        }

        public void UpdateActiveTabPageContent(FrameworkElement view)
        {
            var contractView = FrameworkElementAdapters.ViewToContractAdapter(view);
            _tabServiceProvider.UpdateActiveTabPageContent(contractView);
        }

        public void ShowElement(Guid id)
        {
            _tabServiceProvider.ShowElement(id);
        }

        public void ShowElement(Guid id, bool openNewTab)
        {
            _tabServiceProvider.ShowElement(id, openNewTab);
        }

        public void ShowElement(Guid id, DateTime version)
        {
            _tabServiceProvider.ShowElement(id, version);
        }

        public void ShowElement(Guid id, DateTime version, object[] args)
        {
            _tabServiceProvider.ShowElement(id, version, args);
        }

        public void ShowElement(Guid id, DateTime version, Dictionary<string, string> parameters)
        {
            _tabServiceProvider.ShowElement(id, version, parameters);
        }

        public void UpdateActiveTabPageTitle(string title)
        {
            _tabServiceProvider.UpdateActiveTabPageTitle(title);
        }

        public void UpdateTabPageTitle(Guid tabId, string title)
        {
            _tabServiceProvider.UpdateTabPageTitle(tabId, title);
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // Returning null gives an unlimited lease, so a caller in another domain keeps a
            // usable reference however long it stays idle.
            return null;
        }
    }
}
