/*
 * Host-side counterpart of the plugin tab builder. It receives views as INativeHandleContract,
 * turns them back into framework elements through HostTabServiceProvider, and forwards add, remove
 * and list calls to the wrapped ITabsBuilder, which the constructor requires to be non-null.
 */
using System;
using System.AddIn.Contract;
using Welletec.Pilot.PluginObjects.CrossDomainWrappers.TabsExtension;
using Welletec.Pilot.SDK.Tabs;

namespace Welletec.Pilot.PluginLoader.ClientHost.TabsExtension
{
    public class HostTabsBuilder : ITabsBuilderCrossDomain
    {
        private ITabsBuilder _tabsBuilder;

        public HostTabsBuilder(ITabsBuilder tabsBuilder)
        {
            _tabsBuilder = tabsBuilder ?? throw new ArgumentNullException(nameof(tabsBuilder));
        }

        public void AddTab(Guid id, string title, INativeHandleContract view)
        {
            var viewElement = HostTabServiceProvider.GetFrameworkElement(view);
            _tabsBuilder.AddTab(id, title, viewElement);
        }


        public void RemoveTab(Guid id)
        {
            _tabsBuilder.RemoveTab(id);
        }

        public ITab[] GetTabs()
        {
            return _tabsBuilder.GetTabs();
        }


        public void Dispose()
        {
        }
    }
}
