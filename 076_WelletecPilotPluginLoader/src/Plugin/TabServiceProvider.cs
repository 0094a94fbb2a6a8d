/*
 * Adapts the plugin-side ITabServiceProvider to a cross-domain host interface. Most calls are
 * forwarded unchanged. OpenTabPage and UpdateTabPageContent first turn the WPF view into a native
 * handle contract with FrameworkElementAdapters.ViewToContractAdapter, so the visual can be passed
 * to the other domain. Tab pages are identified by title in every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Markup;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    internal class TabServiceProvider : MarshalByRefObject, ITabServiceProvider
    {
        private readonly ITabServiceProviderCrossDomain _tabServiceProvider;

        /// <summary>
        /// A null inner provider is rejected at construction.
        /// </summary>
        public TabServiceProvider(ITabServiceProviderCrossDomain tabServiceProvider)
        {
            if (tabServiceProvider == null)
            {
                throw new ArgumentNullException("tabServiceProvider");
            }
            _tabServiceProvider = tabServiceProvider;
        }

        public IEnumerable<string> GetTabPageTitles()
        {
            // The titles are enumerated once here, and the caller receives a concrete list rather
            // than a deferred sequence.
            return _tabServiceProvider.GetTabPageTitles().ToList();
        }

        public string GetActiveTabPageTitle()
        {
            return _tabServiceProvider.GetActiveTabPageTitle();
        }

        public void ActivateTabPage(string title)
        {
            _tabServiceProvider.ActivateTabPage(title);
        }

        public string OpenNewTabPage(bool isInOtherPane = false)
        {
            return _tabServiceProvider.OpenNewTabPage(isInOtherPane);
        }

       public void OpenTabPage(string title, FrameworkElement view, bool isInOtherPane = false)
        {
            // The adapter wraps the FrameworkElement in an INativeHandleContract. That contract is
            // what crosses to the host instead of the element itself.
            var nativeHandleContract =  System.AddIn.Pipeline.FrameworkElementAdapters.ViewToContractAdapter(view);
            _tabServiceProvider.OpenTabPage(title, nativeHandleContract, isInOtherPane);
        }

        public void CloseTabPage(string title)
        {
            _tabServiceProvider.CloseTabPage(title);
        }

        public void UpdateTabPageContent(string oldTitle, string newTitle, FrameworkElement view)
        {
            // The new view is converted the same way. oldTitle selects the existing page, and
            // newTitle is passed along with the new content.
            var nativeHandleContract = System.AddIn.Pipeline.FrameworkElementAdapters.ViewToContractAdapter(view);
            _tabServiceProvider.UpdateTabPageContent(oldTitle, newTitle, nativeHandleContract);
        }

        /// <summary>
        /// A null lease means the remoting proxy never expires.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
