/*
 * Plugin-side tab builder that forwards every call to a HostTabsBuilder. Before adding a tab, it
 * turns the WPF view into an INativeHandleContract with the System.AddIn FrameworkElementAdapters,
 * the form in which a visual crosses to the host side. Removing and listing tabs pass straight
 * through.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Windows;
using Welletec.Pilot.SDK.Tabs;

namespace Welletec.Pilot.PluginLoader.ClientHost.TabsExtension
{
    public class ExtensionTabsBuilder : ITabsBuilder
    {
        private readonly HostTabsBuilder _hostTabBuilder;

        public ExtensionTabsBuilder(HostTabsBuilder hostTabBuilder)
        {
            _hostTabBuilder = hostTabBuilder;
        }

        public void AddTab(Guid id, string title, FrameworkElement view)
        {
            var viewNativeHandleContract = FrameworkElementAdapters.ViewToContractAdapter(view);
            _hostTabBuilder.AddTab(id, title, viewNativeHandleContract);
        }

        public void Dispose()
        {
        }

        public ITab[] GetTabs()
        {
            return _hostTabBuilder.GetTabs();
        }

        public void RemoveTab(Guid id)
        {
            _hostTabBuilder.RemoveTab(id);
        }
    }
}
